/*
 * Splits a command string into words on spaces while keeping spaces inside quotes. Quoted spaces
 * are first masked as NUL characters, runs of spaces are collapsed, and the string is split. The
 * NULs are then turned back into spaces.
 */
namespace dorraNo.Utils {
	static public class CommandLine {
		static public string[] ParseCommand(string command) {
			string[] commandWords;
			bool haveQuotes = false;

			char[] cmdChars = command.ToCharArray();

			for ( int i = 0; i < cmdChars.Length; i++ ) {
				switch ( cmdChars[i] ) {
					case '"':
						haveQuotes = !haveQuotes;
						break;

					case ' ':
						if ( haveQuotes ) {
							cmdChars[i] = '\0';
						}
						break;
				}
			}

			command = new string(cmdChars);
			while ( command.Contains("  ") ) {
				command = command.Replace("  ", " ");
			}

			commandWords = command.Split(new char[] { ' ' });

			for ( int i = 0; i < commandWords.Length; i++ ) {
				commandWords[i] = commandWords[i].Replace('\0', ' ');

				// A word such as "a b" loses its outer quotes, while a lone quote is kept because
				// its length is 1.
				if ( commandWords[i].Length > 1 && commandWords[i].StartsWith("\"") && commandWords[i].EndsWith("\"") ) {
					commandWords[i] = commandWords[i].Substring(1, commandWords[i].Length - 2);
				}

				commandWords[i] = commandWords[i].Replace("\"\"", "\"");
			}

			return commandWords;
		}
	}
}
