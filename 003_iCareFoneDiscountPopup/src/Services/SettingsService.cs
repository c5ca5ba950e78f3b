/*
 * Keeps small settings in a JSON file under the user's roaming application-data folder, at present
 * the time an animation was last shown, and uses it to limit the animation to once per 24 hours.
 * The file is read once per instance into an in-memory dictionary on first use. Each write updates
 * that dictionary and rewrites the whole file. Read and write failures are caught, so a broken or
 * unwritable file acts like an empty one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace iCareFone.DiscountPopup.Services
{
    /// <summary>
    /// 设置管理服务接口
    /// </summary>
    public interface ISettingsService
    {
        DateTime? GetLastAnimationTime();
        void SetLastAnimationTime(DateTime time);
        bool ShouldShowAnimation();
        void ResetAnimationSettings();
    }

    /// <summary>
    /// 设置管理服务实现
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "iCareFone",
            "discount_settings.json");
        
        private const string SettingsFileName = "discount_settings.json";
        
        /// <summary>
        /// Monitor locks are re-entrant, so public methods can hold this lock while calling
        /// LoadSettings, which takes it again.
        /// </summary>
        private readonly object _lock = new object();
        
        // 内存中的设置字典
        private Dictionary<string, object> _settings;

        public DateTime? GetLastAnimationTime()
        {
            LoadSettings();
            
            lock (_lock)
            {
                if (_settings != null && _settings.ContainsKey("LastAnimationTime"))
                {
                    // A stored value that is not a string, such as a number typed into the file,
                    // counts as absent.
                    var strValue = _settings["LastAnimationTime"] as string;
                    if (strValue != null)
                    {
                        // 尝试多种格式解析
                        DateTime parsedTime;
                        // The exact pattern is the one SetLastAnimationTime writes, and the
                        // invariant fallback accepts other parsable forms; an unparsable string
                        // yields null.
                        if (DateTime.TryParseExact(strValue, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime))
                        {
                            return parsedTime;
                        }
                        else if (DateTime.TryParse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedTime))
                        {
                            return parsedTime;
                        }
                    }
                    return null;
                }
            }
            
            return null; // 如果不存在，返回null表示从未显示过
        }

        public void SetLastAnimationTime(DateTime time)
        {
            LoadSettings();
            
            lock (_lock)
            {
                // Local time is stored without zone or fractional seconds, so the value read back
                // can be up to a second earlier than the one passed in.
                _settings["LastAnimationTime"] = time.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                SaveSettings();
            }
        }

        public bool ShouldShowAnimation()
        {
            var lastTime = GetLastAnimationTime();
            if (!lastTime.HasValue)
            {
                return true; // 从未显示过动画，应该显示
            }
            
            // 检查距离上次显示是否已过24小时
            var hoursPassed = (DateTime.Now - lastTime.Value).TotalHours;
            // Example: last shown 23.5 hours ago gives false, and 24 hours or more gives true; a
            // stored time in the future gives a negative span and false.
            return hoursPassed >= 24;
        }

        public void ResetAnimationSettings()
        {
            // Loaded first, so the other keys in the file are kept when it is saved back.
            LoadSettings();
            
            lock (_lock)
            {
                if (_settings != null)
                {
                    _settings.Remove("LastAnimationTime");
                }
                SaveSettings();
            }
        }
        
        private void LoadSettings()
        {
            lock (_lock)
            {
                // The file is loaded only while the dictionary is still null, so later changes to
                // the file by others go unseen and are overwritten by the next save.
                if (_settings == null)
                {
                    _settings = new Dictionary<string, object>();
                    
                    if (File.Exists(SettingsPath))
                    {
                        try
                        {
                            string json = File.ReadAllText(SettingsPath);
                            var loadedSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                            if (loadedSettings != null)
                            {
                                _settings = loadedSettings;
                            }
                        }
                        catch (Exception)
                        {
                            // 如果读取失败，创建新的字典
                            _settings = new Dictionary<string, object>();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Callers hold _lock when they call this; it creates the folder on first save and replaces
        /// the file's whole content with the current dictionary.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                string directory = Path.GetDirectoryName(SettingsPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                
                string json = JsonConvert.SerializeObject(_settings);
                File.WriteAllText(SettingsPath, json);
            }
            catch
            {
                // 忽略保存错误，不影响功能
            }
        }
    }
}
