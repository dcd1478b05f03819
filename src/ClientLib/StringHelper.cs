#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using VelneLio.ApplicationResources;
using VelneLio.ClientLib.Properties;

#endregion

namespace VelneLio.ClientLib {
  public static class StringHelper {
    #region Constants

    private const string StringDictionaryKey = "__is_StringDictionary_wrapper__";

    #endregion

    #region Public methods

    /// <summary>
    /// Serializes an object to string.
    /// </summary>
    /// <param name="o">The object to serialize.</param>
    /// <returns>A string which contains the entire serialized object if supported.</returns>
    public static string SerializeToString(object o) {
      if (o == null) {
        return null;
      }

      // Will fail if o is not of type Serializable since it uses
      // the binary formatter for serializing the object to string!
      StringDictionary sd = o as StringDictionary;
      if (sd != null) {
        // If list is a StringDictionary, we make a Hashtable out of it and store
        // a reference in this Hashtable - since StringDictionary is not Serializable...
        Hashtable hs = new Hashtable();
        foreach (string key in sd.Keys) {
          hs[key] = sd[key];
        }
        hs[StringDictionaryKey] = true;
        o = hs;
      }

      BinaryFormatter binaryFormatter = new BinaryFormatter();
      using (MemoryStream memoryStream = new MemoryStream()) {
        binaryFormatter.Serialize(memoryStream, o);
        return Convert.ToBase64String(memoryStream.ToArray());
      }
    }

    /// <summary>
    /// Deserializes an object from its String representation that was serialized using SerializeToString method.
    /// </summary>
    /// <param name="s">The String to try to deserialize.</param>
    /// <param name="ignoreSerializationExceptions">if true, en exceptions will be ignored during deserialization. This is true per default.</param>
    /// <returns>The object or null if the string did not represent a valid object.</returns>
    /// <remarks>The method can also restore objects serialized to string that contain a StringDictionary object.</remarks>
    public static object DeserializeFromString(string s, bool ignoreSerializationExceptions = true) {
      if (s == null || s.Length <= 0) {
        return null;
      }

      try {
        // Will fail if o is not of type Serializable since it uses
        // the binary formatter for serializing the object to string!
        BinaryFormatter binaryFormatter = new BinaryFormatter();

        using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(s))) {
          object o = binaryFormatter.Deserialize(memoryStream);

          Hashtable hs = o as Hashtable;
          if (hs != null) {
            if (hs.ContainsKey(StringDictionaryKey)) {
              // If it is a StringDictionary-wrapped into a Hashtable, we remove the  
              // flag and recreate a StringDictionary object...
              hs.Remove(StringDictionaryKey);
              StringDictionary sd = new StringDictionary();
              foreach (string key in hs.Keys) {
                object val = hs[key];
                if (val == null) {
                  sd[key] = null;
                } else {
                  sd[key] = val.ToString();
                }
              }
              return sd;
            } else {
              return hs;
            }
          } else {
            return o;
          }
        }
      } catch (FormatException ex) {
        if (ignoreSerializationExceptions) {
          Trace.TraceWarning("FormatException while deserializing from " +
              string.Format("string with {0} characters length ('{1}'). ", s.Length, s) +
              "Returning NULL.", ex);

          return null;
        } else {
          throw;
        }
      } catch (System.Runtime.Serialization.SerializationException ex) {
        if (ignoreSerializationExceptions) {
          Trace.TraceWarning("SerializationException while deserializing " +
              string.Format("from string with {0} characters length ('{1}'). ", s.Length, s) +
              "Returning NULL.", ex); return null;
        } else {
          throw;
        }
      }
    }

    #endregion

    /// <summary>
    /// Formats a file size at <paramref name="fileSize"/> for user readable display,
    /// e.g. "20 Bytes", "1.2 KB", "0.1 MB" etc.
    /// </summary>
    /// <param name="fileSize">The file size in bytes.</param>
    /// <returns>The file size as user readable string, e.g. "256 Bytes", "1.2KB" etc.</returns>
    public static string FormatFileSize(long fileSize) {
      if (fileSize < 1024L) {
        return string.Format(Thread.CurrentThread.CurrentCulture,
            "{0} {1}", fileSize, AppResInformation.ReplacePlaceholders(Resources.Str_FormatFileSize_Bytes));
      } else if (fileSize < 100L * 1024L) {
        return string.Format(Thread.CurrentThread.CurrentCulture,
            "{0:F1} {1}", fileSize / 1024.0, AppResInformation.ReplacePlaceholders(Resources.Str_FormatFileSize_KB));
      } else if (fileSize < 1024L * 1024L) {
        return string.Format(Thread.CurrentThread.CurrentCulture,
            "{0} {1}", fileSize / 1024L, AppResInformation.ReplacePlaceholders(Resources.Str_FormatFileSize_KB));
      } else if (fileSize < 1024L * 1024L * 1024L) {
        return string.Format(Thread.CurrentThread.CurrentCulture,
            "{0:F1} {1}", fileSize / (1024.0 * 1024.0), AppResInformation.ReplacePlaceholders(Resources.Str_FormatFileSize_MB));
      } else if (fileSize < 1024L * 1024L * 1024L * 1024L) {
        return string.Format(Thread.CurrentThread.CurrentCulture,
            "{0:F2} {1}", fileSize / (1024.0 * 1024.0 * 1024.0), AppResInformation.ReplacePlaceholders(Resources.Str_FormatFileSize_GB));
      } else {
        return string.Format(Thread.CurrentThread.CurrentCulture,
            "{0:F2} {1}", fileSize / (1024.0 * 1024.0 * 1024.0 * 1024.0), AppResInformation.ReplacePlaceholders(Resources.Str_FormatFileSize_TB));
      }
    }

    #region Validate email address (comma separated...)

    public static bool IsValidEMailAddress(string emailAddress) {
      if ((emailAddress != null) && (emailAddress.Trim().Length > 0)) {

        string[] addresses = SplitEMailAddresses(emailAddress, false);
        if (addresses.Length > 0) {
          return addresses.Select(doIsValidEMailAddress).All(valid => valid);
        }

      }
      return false;
    } // IsValidEMailAddress()


    public static string[] SplitEMailAddresses(string emailAddress, bool removeInvalid) {
      if (string.IsNullOrEmpty(emailAddress)) {
        return new string[0];
      }

      var queryQuotes = new List<char> { '"' };
      var queryMailSeparators = new List<char> { ';', ',', '\r', '\n' };

      var parsed = tokenize(emailAddress, queryQuotes, queryMailSeparators);
      var parsedUnique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

      foreach (var item in parsed) {
        string str = item?.Trim();

        if (!string.IsNullOrEmpty(str)) {
          if (!removeInvalid || doIsValidEMailAddress(item)) {
            parsedUnique.Add(str);
          }
        }
      }

      return parsedUnique.ToArray();
    }  // SplitEMailAddresses()


    private enum State {
      /// <summary>
      /// we are not currently in a token
      /// </summary>
      None,
      /// <summary>
      /// We are currently in a token that has been found between separators or at the beginning of the string
      /// </summary>
      InSeparator,
      /// <summary>
      /// We have found an opening quote, seek the next one
      /// </summary>
      InQuote
    }

    private static IEnumerable<string> tokenize(string input, ICollection<char> quotes, IList<char> separators) {
      var tokens = new List<string>();

      // the last char has to be a separator
      input += separators[0];

      var state = State.None;
      State? stateAfterSep = null;
      var currentToken = new System.Text.StringBuilder();

      foreach (var c in input) {
        // first, get state transitions/actions
        switch (state) {
          case State.None:
            if (separators.Contains(c)) {
              continue; // skip char
            } else if (quotes.Contains(c)) {
              state = State.InQuote;
            } else {
              state = State.InSeparator;
            }
            break;
          case State.InSeparator:
            if (separators.Contains(c)) {
              stateAfterSep = State.None;
            } else if (quotes.Contains(c)) {
              state = State.InQuote;
            }
            break;
          case State.InQuote:
            if (quotes.Contains(c)) {
              state = State.InSeparator;
            }
            break;
          default:
            throw new NotSupportedException();
        }
        // process after state transition
        if (stateAfterSep != null) {
          var trimmedToken = currentToken.ToString().Trim();
          if (!string.IsNullOrEmpty(trimmedToken)) {
            tokens.Add(trimmedToken);
          }
          currentToken = new System.Text.StringBuilder();
          state = (State)stateAfterSep;
          stateAfterSep = null;
        } else {
          currentToken.Append(c);
        }
      }
      return tokens.ToArray();
    } // tokenize()


    private static bool doIsValidEMailAddress(string emailAddress) {

      string emailTmp = extractEMailAddress(emailAddress).Trim();

      if (emailTmp.Length <= 0)
        return false;

      int pos = emailTmp.IndexOf('@');
      if ((pos < 0) ||
        (emailTmp.LastIndexOf('.') < (pos + 1))) {
        return false;

      } else {
        if (emailTmp.IndexOf('@', pos + 1) > pos)
          return false;

        if (emailTmp.Substring(pos + 1, 1) == ".")
          return false;

        if (emailTmp.Substring(emailTmp.Length - 2).IndexOf('.') > 0)
          return false;
      }

      return true;
    } // doIsValidEMailAddress()


    private static string extractEMailAddress(string address) {
      if (string.IsNullOrEmpty(address))
        return string.Empty;

      address = address.Trim();
      if (string.IsNullOrEmpty(address))
        return string.Empty;

      int posOpen = address.IndexOf('<');
      int posClose = address.IndexOf('>');
      if (posOpen >= 0 && posClose > posOpen)
        return address.Substring(posOpen + 1, posClose - posOpen - 1);

      return address;
    } // extractEMailAddress()

    #endregion
  }
}
