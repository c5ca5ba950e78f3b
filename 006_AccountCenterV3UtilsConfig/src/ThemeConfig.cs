/*
 * Defines the JSON-serialized theme settings and the editable color entries they contain.
 * ThemeColorItem routes every property write through SetField, which raises PropertyChanged only
 * when the value actually changes. It also reads a JSON field named Name and copies it into
 * Description.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 主题配置类(支持 JSON 序列化/反序列化)
    /// </summary>
    public class ThemeConfig
    {
        /// <summary>
        /// 主题名称(如: light, dark, blue)
        /// </summary>
        public string ThemeName { get; set; } = "light";

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName { get; set; } = "明亮主题";

        /// <summary>
        /// 主题描述
        /// </summary>
        public string Description { get; set; } = "默认明亮主题";

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ModifiedAt { get; set; }

        /// <summary>
        /// UI 定制配置(图标淡入淡出等)
        /// </summary>
        public UiCustomizationConfig UiCustomization { get; set; } = new UiCustomizationConfig();

        /// <summary>
        /// 主题配色方案(可编辑的颜色列表)
        /// </summary>
        public List<ThemeColorItem> ColorPalette { get; set; } = new List<ThemeColorItem>();
    }

    /// <summary>
    /// 主题颜色项(用于配置窗口编辑)
    /// </summary>
    public class ThemeColorItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields are written only through SetField, so every change is reported to
        /// PropertyChanged subscribers.
        /// </summary>
        private string _key;
        private string _description;
        private string _value;

        /// <summary>
        /// 颜色键(如: Primary, Success, Warning)
        /// </summary>
        public string Key
        {
            get => _key;
            set => SetField(ref _key, value);
        }

        /// <summary>
        /// 颜色描述(用于配置窗口显示)
        /// </summary>
        public string Description
        {
            get => _description;
            set => SetField(ref _description, value);
        }

        /// <summary>
        /// 颜色值(如: #FF5CA3FF)
        /// </summary>
        public string Value
        {
            get => _value;
            set => SetField(ref _value, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Write-only and private: Json.NET fills it from a Name property because of the attribute,
        /// but with no getter it is never written back out. Name is copied only while Description
        /// is blank, so a Description that appears after Name in the JSON replaces the copied
        /// value.
        /// </summary>
        [JsonProperty("Name")]
        private string LegacyName
        {
            set
            {
                if (string.IsNullOrWhiteSpace(Description) && !string.IsNullOrWhiteSpace(value))
                {
                    Description = value;
                }
            }
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Example: assigning the same Value twice raises PropertyChanged once;
            // [CallerMemberName] supplies Key, Description or Value as the property name.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is read once through ?., so no event is raised when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
