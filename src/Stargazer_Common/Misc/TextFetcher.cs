using System;
using System.Text;
using System.Collections.Generic;
using MagickaServerUtil.Data;
using UnityEngine;
using Random = UnityEngine.Random;

public class TextFetcher : MonoBehaviour {
	private const char VariableToken = '%', Delimiter = '}', PlatformDelimiter = '@';

	[SerializeField]
	private TextAsset[] _languages;

	static string FileNewLine { get { return "\r\n"; } }
	static string TextNewLineToken { get { return "|"; } }
	static string RenderingNewLine { get { return "\n"; } }

	/// <summary>
	/// Performs a cheap test to determine if a string may contain a compile-time variable, either by returning
	/// true if it does or that it cannot be sure. A false return means that the string does not contain the variable.
	/// </summary>
	private static bool MayHaveCompileVar(string str) {
		int posOpen = str.IndexOf('<');
		return posOpen != -1 && str.IndexOf('>') > posOpen;
	}

	/// <summary>
	/// Expands all compile-time variables (in <>'s) in  a given input string.
	/// </summary>
	/// <param name="inputId">The id of the text string to parse. If variable definitions are contained in inputted text, they do not become resolved by this method.</param>
	/// <param name="input">The text string to parse. If variable definitions are contained in inputted text, they do not become resolved by this method.</param>
	/// <param name="vars">A dictionary definition containing variable search strings and replacement strings.</param>
	/// <returns>The expanded string with all compile-time variables included.</returns>
	private static string CheckCompileVars(string inputId, string input, Dictionary<string, string> vars, Stack<string> stack = null) {
		// This function is inteded to replace text strings written as <variable> with a
		// pre-defined string from the text support folder.

		string var = string.Empty;
		string parsed = string.Empty;
		bool inVariable = false;

		for (int i = 0; i < input.Length; i++) {
			char c = input[i];

			// Check for open variable length notation (<).

			if (c == '<') {
				inVariable = true;
				var = string.Empty;
			} else if (c == '>' && inVariable) {
				// Check for closing variable length notation (>).

				inVariable = false;
				if (stack == null || !stack.Contains(var)) {
					// Handle each case according to a dictionary lookup in 'vars'.

					string resolved;
					if (vars.TryGetValue(var, out resolved)) {
						if (MayHaveCompileVar(resolved)) {
							if (stack == null) {
								stack = new Stack<string>();
							}
							stack.Push(inputId);
							var newResolved = CheckCompileVars(var, resolved, vars, stack);
							if (newResolved != resolved) {
								vars[var] = newResolved;
								resolved = newResolved;
							}
							stack.Pop();
						}

						// Replace the variable name with the associated value.
						parsed += resolved;
					} else {
						// Include the notation characters as if they were never found.
						// Note that this preserves case in a way that a dictionary cannot.
						parsed += '<' + var + '>';
					}
				} else {
					// A variable already being resolved further up, keep the notation as it is.
					parsed += '<' + var + '>';
				}
			} else {
				if (Char.IsWhiteSpace(c) && inVariable) {
					// Hit whitespace before the closing token, treat literal.
					inVariable = false;
					parsed += '<' + var;
				}
				if (inVariable) {
					// Accumulate the variable string.
					var += c;
				} else {
					// Accumulate the resulting string.
					parsed += c;
				}
			}
		}
		return parsed;
	}

	private static bool IsCurrentPlatform(string id) {
        id = id.ToLower();
        if (id == "pc") {
            return true;
        }
        if (id == "win") {
            return true;
        }
        return false;
	}

	internal static Dictionary<string, string> Load(Language language, TextAsset[] languages) {
        Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		// Select the correct file for input.
        string fileData = null;

        string languageName = language.ToString();
        
        foreach (TextAsset textAsset in languages) {
            if (languageName == textAsset.name) {
                fileData = textAsset.text;
                break;
            }
        }

        if (fileData == null) {
            Debug.LogError("No resource file could be found for language " + languageName);
            return null;
        }

		var fileVars = new List<string>();
		var platformVars = new Dictionary<string, string>();

        string[] lines = (fileData).Split(new string[] { FileNewLine }, StringSplitOptions.None);
		for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++) {
			string line = lines[lineIndex];
			if (line.StartsWith("#", StringComparison.OrdinalIgnoreCase) || line.Trim().Length == 0) {
				continue;
			}

			int delimiterIndex = line.IndexOf(Delimiter);
			if (delimiterIndex == -1) {
				Debug.LogError("Parse error at line " + (lineIndex + 1).ToString(Services.DataCulture) + " in language " + languageName + ": Expected a '" + Delimiter + "'");
				continue;
			}

			string id = line.Substring(0, delimiterIndex).Trim();
			string text = line.Substring(delimiterIndex + 1).Trim();

			if (texts.ContainsKey(id)) {
				Debug.LogWarning("Language: " + languageName + " TextID: " + id + " - Already exists!");
				continue;
			}

			// Convert newlines into a different identifier (for multi-line rendering)
            text = text.Replace(TextNewLineToken, RenderingNewLine);

			// Resolve platform-specific definitions
            int atPos = id.IndexOf(PlatformDelimiter);
            if (atPos != -1) {
                // Platform-specific
                string platform = id.Substring(atPos + 1);

                if (IsCurrentPlatform(platform)) {
                    // Keep the variable but apply the correct new text instead.
                    id = id.Substring(0, atPos);

                    if (platformVars.ContainsKey(id)) {
                        Debug.LogWarning("Language: " + languageName + " TextID: " + id + ", platform " + platform + " - Already exists!");
					} else {
						platformVars.Add(id, text);

						if (MayHaveCompileVar(text)) {
							fileVars.Add(id);
						}
					}
                } else {
                    // Skip; this entry is for another platform
                }
            } else {
                // No platform indicated, applies to all platforms
				// Look for embedded variables
				if (MayHaveCompileVar(text)) {
					fileVars.Add(id);
				}
				texts.Add(id, text);
			}
		}

		// Copy over platform overrides last
		foreach (var couple in platformVars) {
            texts[couple.Key] = couple.Value;
		}

		// Process compile-time variables
		foreach (string compileVar in fileVars) {
			texts[compileVar] = CheckCompileVars(compileVar, texts[compileVar], texts);
		}

        return texts;
	}

	private Dictionary<string, string> texts;

	internal void Load(Language lang) {
		texts = Load(lang, _languages);
		if (texts == null) {
			texts = new Dictionary<string, string>();
		}
	}

	public bool Exists(string textId) {
		return texts.ContainsKey(textId);
	}

	private static bool TryGetIndex(string str, out int index, out int charNum) {
		string strIndex = string.Empty;
		char c;
		for (int idx = 0; idx < str.Length; idx++) {
			c = str[idx];
			if (Char.IsDigit(c)) {
				strIndex += c;
			} else {
				break;
			}
		}
		charNum = strIndex.Length;

		if (strIndex.Length == 0) {
			index = 0;
			return false;
		} else {
			return Int32.TryParse(strIndex, out index);
		}
	}

	private static bool HasIndex(string str) {
		return str.Length > 0 && Char.IsDigit(str[0]);
	}

	public string Fetch(string textId, params object[] variables) {
		if (texts.ContainsKey(textId)) {
			string str = texts[textId];

			// Count wanted formats
			string[] parts = str.Split(VariableToken);
			int largestIndex = -1;
			for (int idx = 1; idx < parts.Length; idx++) {
				int index, charNum;
				if (TryGetIndex(parts[idx], out index, out charNum)) {
					if (index > largestIndex) {
						largestIndex = index;
					}
				}
			}

			if (largestIndex + 1 != variables.Length) {
				Debug.LogWarning("Passed in the wrong number of variables for id " + textId + "; expected " + (largestIndex + 1) + " got " + variables.Length);
			}

			StringBuilder result = new StringBuilder(str.Length + (largestIndex + 1) * 4);

			int count = 0;
			foreach (string part in parts) {
				int charNum = 0;
				if (count > 0) {
					int index;
					if (TryGetIndex(part, out index, out charNum) && index < variables.Length) {
						result.AppendFormat(Services.PresentationCulture, "{0}", variables[index]);
					} else {
						result.Append(VariableToken);
					}
				}
				result.Append(part.Substring(charNum));

				count++;
			}

			return result.ToString();
		} else {
			Debug.LogWarning("Language: " + Services.GameSettings.Language.ToString() + " TextID: " + textId + " - Could not be found.");
			return textId;
		}
	}

	public string RandomFetch(string[] textIds, params object[] variables) {
		int index = Random.Range(0, textIds.Length);

		string textId = textIds[index];
		return Fetch(textId, variables);
	}
}
