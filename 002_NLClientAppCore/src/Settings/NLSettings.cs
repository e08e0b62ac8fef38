/*
 * Persists client settings as a binary-serialized name-to-value dictionary. Default loads the file
 * lazily and runs Init once, which drops entries deserialized as TypeLoadExceptionHolder and
 * applies version upgrades. SetValue stores a value and raises ValueChanged. SaveDelayed debounces
 * saves onto the caller's synchronization context, and Save writes a temporary file first so Load
 * can recover an interrupted save.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Timers;

namespace NLClientApp.Core.Settings
{
  [Serializable]
public class NLSettings
{
  public static int Version = 2;

  public int SavedVersion { get; protected set; }

  private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

  private static NLSettings _default;

  public static NLSettings Default
  {
    get
    {
      if (NLSettings._default == null)
      {
        NLSettings._default = NLSettings.Load();
        NLSettings._default.Init();
      }
      return NLSettings._default;
    }
  }

  [NonSerialized]
private SettingsValueChangedEventArgs _valueChangedEventArgs = new SettingsValueChangedEventArgs();

  /// <summary>
  /// Together with SavedVersion, this is the only state the serializer writes; events, the timer
  /// and UpgradedToVersion are excluded.
  /// </summary>
  private Dictionary<string, object> _values = new Dictionary<string, object>();

  [NonSerialized]
private System.Timers.Timer _timer;

  private static object _lock = new object();

  [NonSerialized]
public int? UpgradedToVersion;

  public static string GetDefaultPath()
  {
    string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    path = System.IO.Path.Combine(path, "Veltabex\\NetLimiter\\5");
    if (!Directory.Exists(path))
    {
      Directory.CreateDirectory(path);
    }
    path = System.IO.Path.Combine(path, "nl_client_settings.serialized");
    return path;
  }

  public static NLSettings Load()
  {
    return NLSettings.Load(NLSettings.GetDefaultPath());
  }

  public static NLSettings Load(string path)
  {
    NLSettings.Logger.Info("Load: path={0}", new object[]
    {
      path
    });
    try
    {
      string tmpPath = path + ".tmp";
      // A leftover .tmp file takes priority; if it cannot be read, for example after a save cut
      // off mid-write, the main file is loaded instead.
      if (File.Exists(tmpPath))
      {
        try
        {
          NLSettings.Logger.Info("Loading from tmp: path={0}", new object[]
          {
            tmpPath
          });
          return NLSettings.LoadInternal(tmpPath);
        }
        catch (Exception ex)
        {
          NLSettings.Logger.Error(ex, "Failed to load settings from tmp path");
          return NLSettings.LoadInternal(path);
        }
      }
      if (File.Exists(path))
      {
        return NLSettings.LoadInternal(path);
      }
      // When there is no current file, a file at the same path but under a folder segment named 4
      // instead of 5 is copied in and loaded.
      string v4 = path.Replace("\\5\\", "\\4\\");
      if (File.Exists(v4))
      {
        NLSettings.Logger.Warn("Load v4 settings");
        File.Copy(v4, path);
        return NLSettings.LoadInternal(path);
      }
      NLSettings.Logger.Info("New settings created");
    }
    catch (Exception ex2)
    {
      NLSettings.Logger.Error(ex2);
    }
    return new NLSettings();
  }

  private static NLSettings LoadInternal(string path)
  {
    using (Stream stream = File.Open(path, FileMode.Open))
    {
      BinaryFormatter binaryFormatter = new BinaryFormatter();
      return (NLSettings)binaryFormatter.Deserialize(stream);
    }
  }

  public NLSettings()
  {
    this.SavedVersion = NLSettings.Version;
  }

  public void Save()
  {
    this.Save(NLSettings.GetDefaultPath());
  }

  public void SaveDelayed()
  {
    if (this._timer == null)
    {
      // Without a synchronization context no delayed save is scheduled, and the call returns
      // silently.
      SynchronizationContext synCtx = SynchronizationContext.Current;
      if (synCtx == null)
      {
        return;
      }
      this._timer = new System.Timers.Timer();
      this._timer.AutoReset = false;
      this._timer.Elapsed += new ElapsedEventHandler((object s, ElapsedEventArgs a) =>
      {
        // Send runs the save on the captured context's thread and waits for it; exceptions are
        // swallowed so a failed save does not propagate out of the timer callback.
        synCtx.Send(delegate (object state)
        {
          try
          {
            this.Save();
          }
          catch
          {
          }
        }, null);
      });
    }
    // Each call restarts the 15-second countdown, so a burst of changes leads to a single save
    // after the last one.
    this._timer.Interval = 15000.0;
    this._timer.Start();
  }

  public void CancelDelayedSave()
  {
    if (this._timer != null)
    {
      this._timer.Stop();
      this._timer.Dispose();
      this._timer = null;
    }
  }

  [field: NonSerialized]
  public event EventHandler PriorSaved;

  public void Save(string path)
  {
    NLSettings.Logger.Debug("Save: path={0}", new object[]
    {
      path
    });
    if (this._timer != null)
    {
      this._timer.Enabled = false;
    }
    if (this.PriorSaved != null)
    {
      this.PriorSaved(this, EventArgs.Empty);
    }
    string tmpPath = path + ".tmp";
    try
    {
      using (Stream stream = File.Open(tmpPath, FileMode.Create))
      {
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        binaryFormatter.Serialize(stream, this);
      }
    }
    catch (Exception ex)
    {
      NLSettings.Logger.Error(ex, "Failed to save settings: path={0}", new object[]
      {
        path
      });
      if (File.Exists(tmpPath))
      {
        File.Delete(tmpPath);
      }
      throw ex;
    }
    // The target is deleted first because File.Move fails if the destination exists; between these
    // two steps only the .tmp copy exists.
    if (File.Exists(path))
    {
      File.Delete(path);
    }
    File.Move(tmpPath, path);
  }

  private void Init()
  {
    List<string> list = null;
    foreach (KeyValuePair<string, object> keyValuePair in this._values)
    {
      // Matching entries are collected here and removed after the loop, since the dictionary
      // cannot be changed while it is being enumerated.
      if (keyValuePair.Value?.GetType().Name == "TypeLoadExceptionHolder")
      {
        if (list == null)
        {
          list = new List<string>();
        }
        list.Add(keyValuePair.Key);
      }
    }
    if (list != null)
    {
      foreach (string key in list)
      {
        this._values.Remove(key);
      }
    }
    if (this.SavedVersion < 1)
    {
      GeneralSettings.Default.SetUnits(ByteUnitsSource.AutoBytes, ByteUnits.Byte);
    }
    // For example, a loaded SavedVersion of 1 with Version 2 becomes 2 and sets UpgradedToVersion
    // to 2; a newly constructed instance already starts at Version.
    if (this.SavedVersion < NLSettings.Version)
    {
      this.SavedVersion = NLSettings.Version;
      this.UpgradedToVersion = new int?(NLSettings.Version);
    }
  }

  /// <summary>
  /// Returns def when the name is missing or the stored value is not a T; for example, a stored int
  /// read as a string gives def.
  /// </summary>
  public T GetValue<T>(string name, T def = default(T))
  {
    object result;
    if (!this._values.TryGetValue(name, out result))
    {
      return def;
    }
    if (result is T)
    {
      return (T)((object)result);
    }
    return def;
  }

  public object GetValue(string name)
  {
    object result = null;
    this._values.TryGetValue(name, out result);
    return result;
  }

  public bool SetValue(string name, object value)
  {
    // The != here is a reference comparison on object; when it reports a difference, the value is
    // stored, ValueChanged is raised and true is returned.
    if (this.GetValue(name) != value)
    {
      this._values[name] = value;
      this.OnValueChanged(name);
      return true;
    }
    return false;
  }

  [field: NonSerialized]
  public event EventHandler<SettingsValueChangedEventArgs> ValueChanged;

  private void OnValueChanged(string name)
  {
    if (this.ValueChanged != null)
    {
      // One args instance is reused for every notification, so ValueName is only meaningful during
      // the handler call.
      this._valueChangedEventArgs.ValueName = name;
      this.ValueChanged(this, this._valueChangedEventArgs);
    }
  }
}
}
