/*
 * Holds a template's localized texts as key/value entries, flags duplicate sheet and choice names,
 * tracks whether every text is filled in and whether there are unsaved changes, and saves and
 * loads the whole set as JSON. The constructors, Deserialize and UpdateKeys build the entry list,
 * and SetPositions then sorts it and records which indices hold sheet keys and which hold each
 * choice group. CheckSheetNames and CheckChoiceNames use those indices to set InvalidValue on
 * entries with clashing texts, and CheckCompleteness turns blank or invalid entries into
 * IsIncomplete. SetPositions must run again after any change to the entry list, because the
 * recorded indices point into the sorted list. An entry's value edit marks its locale dirty, and
 * TemplateLocaleContainer passes a locale's switch to dirty on to its own listeners.
 */
using Synoro.Products.Globalization.Properties;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Synoro.Products.Globalization
{
  /// <summary>
  /// Only Name and Entries go into the JSON, so Deserialize rebuilds the positions and the validity
  /// and completeness flags after loading.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  public class TemplateLocale: INotifyPropertyChanged
  {
    /// <summary>
    /// Has no JSON attribute, so all its public members are serialized, the Parent back-reference
    /// included.
    /// </summary>
    public class Entry: INotifyPropertyChanged
    {
      public string Key { get; set; }

      private string mValue = null;
      public string Value
      {
        get { return mValue; }
        set { mValue = value; OnPropertyChanged("Value"); }
      }

      private bool mInvalidValue = false;
      public bool InvalidValue
      {
        get { return mInvalidValue; }
        set { mInvalidValue = value; OnPropertyChanged("InvalidValue"); }
      }

      public TemplateLocale Parent;

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// The locale is marked dirty only while a handler is attached, and Parent must be set by
      /// then or the call throws.
      /// </summary>
      protected void OnPropertyChanged(string propertyName)
      {
        if (PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
          if (propertyName == "Value")
            Parent.IsDirty = true;
        }
      }
    }

    /// <summary>
    /// Indices into the sorted Entries list, which become stale as soon as that list is reordered,
    /// added to or shortened.
    /// </summary>
    private List<int> mSheetPositions = null;
    /// <summary>
    /// A key ending in "Sheet_Main" matches, while "Sheet_A_B" does not, because no underscore may
    /// follow "Sheet_".
    /// </summary>
    private static Regex mRegexSheet = new Regex(@"Sheet_(?<Sheet>((?!_).)*)$");
    /// <summary>
    /// For "A_B_C_D" the group is "A_B_C_"; the greedy first part makes the group run up to the
    /// last underscore when there are more, and keys with fewer than three underscores get no
    /// group.
    /// </summary>
    private static Regex mRegexChoice = new Regex(@"(?<Group>((?!_).+_){3})");
    private Dictionary<string, List<int>> mChoicePositions = null;

    private string mName = null;
    [JsonProperty]
    public string Name
    {
      get { return mName; }
      // Raises Name first, then marks the locale dirty, so loading a name from JSON also makes the
      // locale dirty.
      set { mName = value; OnPropertyChanged("Name"); IsDirty = true; }
    }

    private List<Entry> mEntries = null;
    [JsonProperty]
    public List<Entry> Entries
    {
      get { return mEntries;  }
      set { mEntries = value; OnPropertyChanged("Entries"); }
    }

    private bool mIsDirty = false;
    public bool IsDirty
    {
      get { return mIsDirty;  }
      set { 
        // Raises the event only on a real change, so repeated edits to an already dirty locale
        // raise no further IsDirty events.
        if (mIsDirty != value)
        {
          mIsDirty = value; 
          OnPropertyChanged("IsDirty");
        }
      }
    }

    private bool mIsIncomplete = true;
    public bool IsIncomplete
    {
      get { return mIsIncomplete; }
      set { mIsIncomplete = value; OnPropertyChanged("IsIncomplete"); }
    }

    /// <summary>
    /// Stays null after the parameterless constructor and after Deserialize, and is set only by the
    /// other constructor and by UpdateKeys.
    /// </summary>
    public List<string> AvailableKeys { get; set; }

    public TemplateLocale()
    {
      // The Entries setter runs CheckCompleteness on the empty list, which sets IsIncomplete to
      // false.
      Entries = new List<Entry>();
      IsDirty = false;
      mSheetPositions = new List<int>();
      mChoicePositions = new Dictionary<string, List<int>>();
    }

    public TemplateLocale(List<string> availableKeys)
    {
      Entries = new List<Entry>();
      AvailableKeys = availableKeys;
      // Works on the caller's list itself, because AvailableKeys is the same instance, so
      // duplicates are removed from that list too.
      CheckUniquenessOfKeys();
      mSheetPositions = new List<int>();
      mChoicePositions = new Dictionary<string, List<int>>();
      foreach (string x in AvailableKeys)
      {
        // Value is assigned before Parent here, which works only because no handler is attached
        // yet.
        Entries.Add(new Entry { Key = x, Value = "", Parent = this });
      }
      // Sorts the entries, then records the sheet and choice positions as indices into them.
      SetPositions();
      IsIncomplete = true;
      IsDirty = true;
    }

    public void SetPositions()
    {
      mSheetPositions = new List<int>();
      mChoicePositions = new Dictionary<string, List<int>>();
      // CompareTo uses a culture-sensitive comparison, and GetTranslationDictionary depends on two
      // locales with the same keys ending up in the same order.
      Entries.Sort(delegate (Entry x, Entry y)
      {
        return x.Key.CompareTo(y.Key);
      });
      if (Entries != null)
      {
        for (int pos = 0; pos < Entries.Count; pos++)
        {
          var x = Entries[pos].Key;
          if (mRegexSheet.IsMatch(x))
          {
            mSheetPositions.Add(pos);
          }
          // A key can both match the sheet pattern and belong to a choice group.
          Match mChoice = mRegexChoice.Match(x);
          if (mChoice.Success)
          {
            string group = mChoice.Groups["Group"].Value;
            List<int> positions;
            if (mChoicePositions.TryGetValue(group, out positions))
            {
              positions.Add(pos);
            }
            else
            {
              positions = new List<int>();
              positions.Add(pos);
              mChoicePositions.Add(group, positions);
            }
          }
        }
      }
    }

    public string GetValue(string key)
    {
      foreach (Entry entry in Entries)
      {
        if (entry.Key == key)
        {
          return entry.Value;
        }
      }
      // The literal "error" is returned when no entry has the key.
      return "error";
    }

    /// <summary>
    /// The type is inserted as regex text, and kp captures the rest of the key up to the end, with
    /// no underscore, pipe or dot in it.
    /// </summary>
    private const string KeyPattern = @"^{0}_(?<kp>[^_|.]*)$";
    /// <summary>
    /// For type "Sheet", an entry with key "Sheet_Main" and the searched value returns "Sheet_Main"
    /// with keyPart "Main"; entries with that value but another key shape are skipped.
    /// </summary>
    public string GetKey(string type, string value, out string keyPart)
    {
      foreach (Entry entry in Entries)
      {
        if (entry.Value == value)
        {
          MatchCollection m = Regex.Matches(entry.Key, string.Format(KeyPattern, type));
          if (m.Count == 1)
          {
            keyPart = m[0].Groups["kp"].Value;
            return entry.Key;
          }
        }
      }
      keyPart = "";
      return "error";
    }

    /// <summary>
    /// Returns the key of the first entry whose value is equal, or "error".
    /// </summary>
    public string GetKey(string value)
    {
      foreach (Entry entry in Entries)
      {
        if (entry.Value == value)
        {
          return entry.Key;
        }
      }
      return "error";
    }

    public void SerializeData(string filename)
    {
      // Reference handling lets each entry's Parent be written as a reference back to the locale
      // instead of the locale being serialized again inside it.
      string json = JsonConvert.SerializeObject(this, Formatting.Indented, new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects });
      File.WriteAllText(filename, json);
    }

    public static TemplateLocale Deserialize(string filename)
    {
      try
      {
        TemplateLocale loc = JsonConvert.DeserializeObject<TemplateLocale>(File.ReadAllText(filename), new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects });
        // Positions must exist before the name checks, and the checks must set InvalidValue before
        // completeness is judged.
        loc.SetPositions();
        loc.CheckSheetNames();
        loc.CheckChoiceNames();
        // Setting Name during loading made the locale dirty, so this resets it.
        loc.IsDirty = false;
        loc.CheckCompleteness();
        return loc;
      }
      catch (Exception exc)
      {
        // Any failure, a missing file or bad JSON included, ends with a console message and a null
        // result.
        Console.WriteLine(exc.Message + "\n" + exc.StackTrace);
      }
      return null;
    }

    internal void UpdateKeys(List<string> newKeys)
    {
      // Entries are collected first and removed afterwards, because removing from a list while a
      // foreach runs over it throws.
      List<Entry> toDelete = new List<Entry>();
      foreach (Entry entry in Entries)
      {
        bool found = false;
        foreach (string key in newKeys)
        {
          if (key.Equals(entry.Key))
          {
            found = true;
            break;
          }
        }
        if (!found)
        {
          toDelete.Add(entry);
          IsDirty = true;
        }
      }
      foreach (Entry entry in toDelete)
      {
        Entries.Remove(entry);
      }
      foreach (string key in newKeys)
      {
        // With entries {a,b,c} and new keys {b,c,d}, a is removed, leaving 2 of 3, so the loop
        // goes on and adds d. Once the counts match, the loop stops early.
        if (newKeys.Count == Entries.Count)
          break;

        bool found = false;
        foreach (Entry entry in Entries)
        {
          if (key.Equals(entry.Key))
          {
            found = true;
            break;
          }
        }
        if (!found)
        {
          Entries.Add(new Entry { Key = key, Value = "", Parent = this });
          IsDirty = true;
        }
      }
      // IsDirty is also true if the locale was already dirty before the call; in that case it
      // re-sorts even when no keys changed.
      if (IsDirty)
      {
        AvailableKeys = new List<string>(newKeys);
        SetPositions();
      }
    }

    /// <summary>
    /// List.Remove drops the first occurrence, so for ["a","b","a"] the result is ["b","a"].
    /// </summary>
    public void CheckUniquenessOfKeys()
    {
      List<string> toDelete = new List<string>();
      for (int pos = 0; pos < AvailableKeys.Count - 1; pos++)
      {
        string key = AvailableKeys[pos];
        for (int otherPos = pos + 1; otherPos < AvailableKeys.Count; otherPos++)
          if (key.Equals(AvailableKeys[otherPos]))
          {
            toDelete.Add(key);
          }
      }
      foreach (string key in toDelete)
      {
        AvailableKeys.Remove(key);
      }
    }

    public void CheckSheetNames(string key = null, bool msg = false, string applicationName = null)
    {
      // With a null key every sheet name is checked; no message is shown then, because CheckNames
      // reports an error only for a named key.
      if (key == null || mRegexSheet.IsMatch(key))
      {
        if (CheckNames(key, msg, mSheetPositions, true))
          ShowNamesMessage(Resources.TemplateLocaleEditor_MsgBox_SameSheetNames_Text, applicationName);
      }
    }

    public void CheckChoiceNames(string key = null, bool msg = false, string applicationName = null)
    {
      // Every group is rechecked silently, because the key is null.
      if (key == null)
      {
        foreach (var pair in mChoicePositions.Values)
        {
          CheckNames(key, msg, pair);
        }
      }
      else
      {
        Match mChoice = mRegexChoice.Match(key);
        if (mChoice.Success)
        {
          var group = mChoice.Groups["Group"].Value;
          List<int> positions;
          if (mChoicePositions.TryGetValue(group, out positions) && CheckNames(key, msg, positions))
          {
            ShowNamesMessage(Resources.TemplateLocaleEditor_MsgBox_SameCoiceNames_Text, applicationName);
          }
        }
      }
    }

    /// <summary>
    /// A method of its own, so the name checks run where WPF cannot be loaded as long as no
    /// message is shown.
    /// </summary>
    private static void ShowNamesMessage(string text, string applicationName)
    {
      MessageBox.Show(text, applicationName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    /// <summary>
    /// Returns true only when msg is set and the entry for the given key ended up invalid.
    /// Comparison is exact and case-sensitive, and blank texts never clash.
    /// </summary>
    private bool CheckNames(string key, bool msg, List<int> positions, bool locale = false)
    {
      bool hasError = false;
      for (int i = 0; i < positions.Count; i++)
      {
        // Flags from an earlier run are cleared first; otherwise the skip of already flagged
        // entries below would keep stale results.
        Entries[positions[i]].InvalidValue = false;
      }
      for (int i = 0; i < positions.Count; i++)
      {
        var entry = Entries[positions[i]];
        var sName = entry.Value;
        // An entry already flagged as a duplicate of an earlier one needs no comparison of its
        // own, because the earlier entry already flagged its equal later entries.
        if (!string.IsNullOrWhiteSpace(sName) && !entry.InvalidValue)
        {
          // For sheets the text "Locale" itself is invalid. For texts ["A","B","A"] in other
          // groups, the first and third entries are flagged.
          if (locale && sName == "Locale")
          {
            entry.InvalidValue = true;
          }
          else
          {
            for (int j = i + 1; j < positions.Count; j++)
            {
              var entry2 = Entries[positions[j]];
              if (sName.Equals(entry2.Value))
              {
                entry.InvalidValue = true;
                entry2.InvalidValue = true;
              }
            }
          }
        }
        if (msg)
          if (key != null && entry.Key == key)
            hasError = entry.InvalidValue;
      }
      return hasError;
    }

    public Dictionary<string, string> GetTranslationDictionary(string group, TemplateLocale oldLoc)
    {
      List<int> positions;
      // The old locale's positions index both locales, so both must hold the same keys in the same
      // sorted order. Of equal old texts, the last one's translation is kept.
      if (!oldLoc.mChoicePositions.TryGetValue(group, out positions))
      {
        return null;
      }
      Dictionary<string, string> dict = new Dictionary<string, string>();
      foreach (var i in positions)
      {
        // If the old locale has "X" at an index where this one has "Y", the result maps "X" to
        // "Y".
        dict[oldLoc.Entries[i].Value] = Entries[i].Value;
      }
      return dict;
    }

    /// <summary>
    /// Stops at the first blank or invalid entry.
    /// </summary>
    public void CheckCompleteness()
    {
      foreach (Entry entry in Entries)
      {
        if (string.IsNullOrWhiteSpace(entry.Value) || entry.InvalidValue)
        {
          IsIncomplete = true;
          return;
        }
      }
      IsIncomplete = false;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      // CheckCompleteness itself sets IsIncomplete, so rechecking on that name would recurse; it
      // runs before the event so handlers see the updated flag.
      if (propertyName != "IsIncomplete")
      {
        CheckCompleteness();
      }
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }

  public class TemplateLocaleContainer: INotifyPropertyChanged
  {
    private bool mIsActive { get; set; }
    public bool IsActive { get { return mIsActive; } set { mIsActive = value; OnPropertyChanged("IsActive"); } }

    private string mName;
    public string Name
    {
      get { return mName; }
      set { mName = value; OnPropertyChanged("Name"); }
    }

    private TemplateLocale mLocale;
    public TemplateLocale Locale
    {
      get
      {
        return mLocale;
      }
      set
      {
        mLocale = value;
        // Subscribes to the new locale so that its IsDirty changes can be passed on.
        mLocale.PropertyChanged += OnLocalePropertyChanged;
        OnPropertyChanged("Locale");
      }
    }

    void OnLocalePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only the switch to dirty is passed on, not the return to clean.
      if (e.PropertyName == "IsDirty" && mLocale.IsDirty)
      {
        OnPropertyChanged("IsDirty");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
