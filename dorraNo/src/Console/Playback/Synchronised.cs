/*
 * Groups several playbacks and drives them through one master playback, the first one registered.
 * Time, speed, play, stop and seek calls go to the master, and its NewTime, Playing and Stopped
 * events are raised again as this object's own. Timeline data and available dates are merged
 * across all playbacks, and an UpdateTimeline event from any playback is passed on. Removing the
 * master promotes the first remaining playback, and calls that need a master throw
 * NoMasterPlaybackException when none exists.
 */
using System;
using System.Collections.Generic;
using ICIMAGESOURCELib;
using System.Drawing;

namespace dorraNo.Console.Playback
{
	public class Synchronised : Playback
	{
		#region Fields.

		private ICSyncPlaybackLib.PlaybackTracker tracker;
		private Playback master;
		private List<Playback> playbacks;
		
		private DateTime loadedDate = DateTime.MinValue;

		#endregion

		#region Constructors.

		public Synchronised(IEnumerable<Playback> playbacks)
		{
			this.playbacks = new List<Playback>(playbacks);
			// The tracker is created before the loop, so Tracker is already set when each playback
			// receives this object through RegisterSynchronised.
			tracker = new ICSyncPlaybackLib.PlaybackTrackerClass();

			foreach(Playback playback in this.playbacks)
			{
				Register(playback);
			}
		}

		#endregion

		internal ICSyncPlaybackLib.PlaybackTracker Tracker { get { return tracker; } }

		public void Add(Playback playback)
		{
			playbacks.Add(playback);

			Register(playback);
		}

		/// <summary>
		/// Only the first playback registered while no master exists becomes master. Every
		/// playback, master or not, has its UpdateTimeline forwarded.
		/// </summary>
		private void Register(Playback playback)
		{
			if (master == null) 
			{
				master = playback;
				playback.RegisterSynchronised(this, true);

				master.NewTime += new EventHandler<NewTimeEventArgs>(master_NewTime);
				master.Playing += new EventHandler<PlayingEventArgs>(master_Playing);
				master.Stopped += new EventHandler<StoppedEventArgs>(master_Stopped);
			}
			else
			{
				playback.RegisterSynchronised(this, false);
			}

			playback.UpdateTimeline += new EventHandler(playback_UpdateTimeline);
		}

		public void Remove(Playback playback)
		{
			if (master == playback)
			{
				// Unsubscribing with new delegate instances works because delegates compare equal
				// by target and method.
				master.NewTime -= new EventHandler<NewTimeEventArgs>(master_NewTime);
				master.Playing -= new EventHandler<PlayingEventArgs>(master_Playing);
				master.Stopped -= new EventHandler<StoppedEventArgs>(master_Stopped);

				master.RegisterSynchronised(this, false);
				master = null;
			}

			playback.UpdateTimeline -= new EventHandler(playback_UpdateTimeline);
			playbacks.Remove(playback);

			// The playback is disposed here, so callers must not reuse it after removal.
			playback.Dispose();

			if (master == null && playbacks.Count > 0)
			{
				// Promotion takes the first remaining list entry and attaches the same three event
				// forwards used in Register.
				master = playbacks[0];
				master.RegisterSynchronised(this, true);

				master.NewTime += new EventHandler<NewTimeEventArgs>(master_NewTime);
				master.Playing += new EventHandler<PlayingEventArgs>(master_Playing);
				master.Stopped += new EventHandler<StoppedEventArgs>(master_Stopped);				
			}

			OnUpdateTimeline();
		}

		private void CheckMaster()
		{
			if (master == null) { throw new NoMasterPlaybackException(); }
		}

		#region Playback Members

		public override PlaybackCapabilities Capabilities
		{
			get { return PlaybackCapabilities.None; }
		}

		public override void Load(DateTime date)
		{
			// The date is recorded even without a master, in which case no loading events are
			// raised.
			loadedDate = date;
			if (master != null)
			{
				Stop();

				OnLoadingStarted();
				// Only the master loads the date.
				master.Load(date);
				OnUpdateTimeline();
				OnLoadingFinished();
			}
		}

		public override bool HasImages
		{
			get { throw new Exception("Synchronised playback does not access the images directly."); }
		}

		void master_NewTime(object sender, NewTimeEventArgs e)
		{
			OnNewTime(e.Time);
		}

		public override TimeSpan Time
		{
			get
			{
				CheckMaster();

				return master.Time;
			}
			set
			{
				CheckMaster();
				
				master.Time = value;
			}
		}

		public override DateTime FullTime
		{
			get 
			{
				CheckMaster();

				return master.FullTime;
			}
		}

		public override Size Size
		{
			get { throw new Exception("Synchronised playback does not access the images directly."); }
		}

		public override void Play(PlaybackDirection direction)
		{
			CheckMaster();

			master.Play(direction);
		}

		void master_Playing(object sender, PlayingEventArgs e)
		{
			OnPlaying(e.Direction);
		}

		public override void Stop()
		{
			if (master != null)
			{
				master.Stop();
			}
		}

		void master_Stopped(object sender, StoppedEventArgs e)
		{
			OnStopped(e.ReachedEnd);
		}

		public override void Seek(PlaybackDirection direction, bool keyFrame, uint count)
		{
			CheckMaster();

			// The keyFrame argument is not forwarded; false is always passed.
			master.Seek(direction, false, count);
		}

		public override void SeekEnd(PlaybackDirection direction)
		{
			switch (direction)
			{
				case PlaybackDirection.Backward:
					Time = TimeSpan.Zero;
					break;

				case PlaybackDirection.Forward:
					// Forward jumps to the last millisecond of the day, 23:59:59.999, because Time
					// is an offset within the loaded day.
					Time = new TimeSpan(0, 23, 59, 59, 999);
					break;
			}
		}

		public override bool IsAtEnd()
		{
			return false;
		}

		public override bool IsAtEnd(PlaybackDirection direction)
		{
			return false;
		}

		public override int MaxSpeed { get { return 8; } }
		public override int MinSpeed { get { return -4; } }

		public override int Speed
		{
			get
			{
				CheckMaster();

				return master.Speed;
			}
			set
			{
				CheckMaster();
 				
				master.Speed = value;
			}
		}

		void playback_UpdateTimeline(object sender, EventArgs e)
		{
			OnUpdateTimeline();
		}

		public override int[] TimelineData
		{
			get
			{
				// One entry per minute of a day (24 × 60 = 1440). Each entry becomes the largest
				// value any playback reports for that minute; for example, 0 and 3 give 3. Every
				// playback's array must have at least 1440 entries, and with no playbacks all
				// entries stay zero.
				int[] data = new int[1440];
				int[] further;

				foreach(Playback p in playbacks)
				{
					further = p.TimelineData;
					for(int i = 0; i < (24 * 60); ++i)
					{
						if (further[i] > data[i]) { data[i] = further[i]; }
					}
				}

				return data;
			}
		}
		
		public override Image GetImage()
		{
			throw new Exception("Synchronised playback does not access the images directly.");
		}
		
		public override byte[] GetImageData(ImageFormat format)
		{
			throw new Exception("Synchronised playback does not access the images directly.");
		}

		public override IEnumerable<DateTime> AvailableDates
		{
			get 
			{
				List<DateTime> alldates = new List<DateTime>();
				foreach(Playback p in playbacks)
				{
					alldates.AddRange(p.AvailableDates);
				}

				// Sorting brings equal dates together. The backward walk then drops each date
				// equal to the one after it, so [d1, d2, d2] becomes [d1, d2].
				alldates.Sort();

				DateTime previous = DateTime.MinValue;
				for (int i = alldates.Count-1; i >= 0; --i)
				{
					if (alldates[i] == previous)
					{
						alldates.RemoveAt(i);
					}
					previous = alldates[i];
				}

				return alldates;
			}
		}

		public override void Dispose()
		{
			// Every playback is disposed and the list is cleared to null, so members that read
			// playbacks cannot be used afterwards.
			master = null;

			foreach(Playback p in playbacks)
			{
				p.Dispose();
			}
			playbacks = null;
			tracker = null;
		}

		public string DebugInfo()
		{
			string debug = string.Empty;

			foreach (Playback playback in playbacks)
			{
				// Each line gives one playback's text, hash code and a master marker, ending with
				// CRLF.
				debug = debug + "Playback: " + playback.ToString() + ", " + playback.GetHashCode() + (playback == master ? " (master)" : "") + "\r\n";
			}
		
			return debug;
		}

		#endregion

	}
}
