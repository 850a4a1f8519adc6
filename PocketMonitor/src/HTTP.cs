/*
 * Fetches a URL with a versioned user agent and turns HTTP error responses into exceptions that
 * hold the status code and description.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;

namespace PocketMonitor
{
  public static class HTTP
  {
    private static string GetVersion()
    {
      return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
    public static HttpWebResponse GetResource(string URL)
    {
      HttpWebRequest Req = (HttpWebRequest)HttpWebRequest.Create(URL);
      Req.UserAgent = "dallaRo PocketMonitor/" + GetVersion();
      try
      {
        return (HttpWebResponse)Req.GetResponse();
      }
      catch (WebException WebExcep)
      {
        HttpWebResponse WebResp = (HttpWebResponse)WebExcep.Response;
        // No response means the server never replied, so the original exception is rethrown.
        if (WebResp == null)
        {          
          throw WebExcep;
        }
        else
        {
          WebException StatusExcep = new WebException(string.Format("{0}: {1}", WebResp.StatusCode, WebResp.StatusDescription));
          // Closed here because the caller never receives this response.
          WebResp.Close();
          throw StatusExcep;
        }
      }
    }
  }
}
