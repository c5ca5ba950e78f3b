/*
 * Holds one product's configuration section. Every setting sits in a nullable or reference field
 * whose getter supplies a fallback when it is null. The fallbacks are a built-in product name,
 * logo path and brand name, 0 for the numeric ids, Single for the product type and Primary for the
 * combo role. The matching Has property reports whether the value was set. KeyPidMappings stays
 * out of JSON, is filled at run time through SetPidForKey and is read through GetPidForKey. Clone
 * copies only the values that were set and deep-copies the collections and mappings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using AccountCenterV3.Utils.Helpers;

namespace AccountCenterV3.Utils.Config
{
    /// <summary>
    /// 产品配置数据
    /// </summary>
    public class ProductConfigSection
    {
        /// <summary>
        /// These fallbacks are returned by the getters and never stored in the fields.
        /// Serialization reads the getters, so a saved section still contains them as explicit
        /// values.
        /// </summary>
        private const string DefaultProductName = "UltData for iOS";
        private const string DefaultLogoPath = "logo.ico";
        private const string DefaultBrandName = "Peldabex";

        private string _productName;
        private string _logoPath;
        private string _loginHelperImagePath;
        /// <summary>
        /// Nullable so that an explicit 0 can be told apart from an absent id, although both read
        /// as 0.
        /// </summary>
        private int? _brandId;
        private string _brandName;
        private ProductType? _productType;
        private string _version;
        private Dictionary<string, List<string>> _featuresList;
        private Dictionary<string, List<string>> _creditsList;
        private PrivilegeDisplayConfig _privilegeDisplay;
        private int? _pid;
        private ComboProductRole? _comboRole;
        private List<int> _subPids;

        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName
        {
            // Assigning null brings the fallback back; an empty string is kept and returned as is.
            get { return _productName ?? DefaultProductName; }
            set { _productName = value; }
        }

        [JsonIgnore]
        internal bool HasProductName => _productName != null;

        /// <summary>
        /// Logo 显示路径
        /// </summary>
        public string LogoPath
        {
            get { return _logoPath ?? DefaultLogoPath; }
            set { _logoPath = value; }
        }

        [JsonIgnore]
        internal bool HasLogoPath => _logoPath != null;

        /// <summary>
        /// 登录帮助界面图片路径
        /// </summary>
        public string LoginHelperImagePath
        {
            get { return _loginHelperImagePath; }
            set { _loginHelperImagePath = value; }
        }

        [JsonIgnore]
        internal bool HasLoginHelperImagePath => _loginHelperImagePath != null;

        /// <summary>
        /// 品牌 ID
        /// </summary>
        public int BrandId
        {
            get { return _brandId ?? 0; }
            set { _brandId = value; }
        }

        [JsonIgnore]
        internal bool HasBrandId => _brandId.HasValue;

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string BrandName
        {
            get { return _brandName ?? DefaultBrandName; }
            set { _brandName = value; }
        }

        [JsonIgnore]
        internal bool HasBrandName => _brandName != null;

        /// <summary>
        /// 主产品类型（Single=软件, Combo=套件）
        /// </summary>
        public ProductType ProductType
        {
            get { return _productType ?? ProductType.Single; }
            set { _productType = value; }
        }

        [JsonIgnore]
        internal bool HasProductType => _productType.HasValue;

        /// <summary>
        /// 软件版本号
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        [JsonIgnore]
        internal bool HasVersion => _version != null;

        /// <summary>
        /// 功能列表（按语言区分，key 为语言代码，值为功能列表）
        /// 配置文件中的 key 可以是 PID（数字）、语言代码（如 "zh-CN"）或产品名称
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public Dictionary<string, List<string>> FeaturesList
        {
            // Unlike most settings, this getter returns null when unset. With
            // NullValueHandling.Include, that null is written to the file as an explicit null
            // entry instead of being left out.
            get { return _featuresList; }
            set { _featuresList = value; }
        }

        /// <summary>
        /// Each call on an unset list returns a new empty dictionary that is not stored, so entries
        /// added to it are lost; assign FeaturesList to keep them.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, List<string>> FeaturesListOrDefault => _featuresList ?? new Dictionary<string, List<string>>();

        [JsonIgnore]
        internal bool HasFeaturesList => _featuresList != null;

        /// <summary>
        /// Credits by language (key is language code, value is credits list)
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public Dictionary<string, List<string>> CreditsList
        {
            get { return _creditsList; }
            set { _creditsList = value; }
        }

        [JsonIgnore]
        public Dictionary<string, List<string>> CreditsListOrDefault => _creditsList ?? new Dictionary<string, List<string>>();

        [JsonIgnore]
        internal bool HasCreditsList => _creditsList != null;


        /// <summary>
        /// 账号中心权益展示配置
        /// </summary>
        [JsonProperty]
        public PrivilegeDisplayConfig PrivilegeDisplay
        {
            // When unset, this returns a fresh all-true PrivilegeDisplayConfig that is not stored.
            // Changes made through the returned object are lost and HasPrivilegeDisplay stays
            // false; assign an instance to keep them.
            get { return _privilegeDisplay ?? new PrivilegeDisplayConfig(); }
            set { _privilegeDisplay = value; }
        }

        [JsonIgnore]
        internal bool HasPrivilegeDisplay => _privilegeDisplay != null;

        /// <summary>
        /// 产品 PID（IPC 握手使用）
        /// </summary>
        public int Pid
        {
            get { return _pid ?? 0; }
            set { _pid = value; }
        }

        [JsonIgnore]
        internal bool HasPid => _pid.HasValue;

        /// <summary>
        /// 套装产品中的角色
        /// </summary>
        public ComboProductRole ComboRole
        {
            get { return _comboRole ?? ComboProductRole.Primary; }
            set { _comboRole = value; }
        }

        [JsonIgnore]
        internal bool HasComboRole => _comboRole.HasValue;

        /// <summary>
        /// 子产品 PID 列表
        /// </summary>
        public List<int> SubPids
        {
            // Returns null when unset; there is no empty-list fallback here.
            get { return _subPids; }
            set { _subPids = value; }
        }

        [JsonIgnore]
        internal bool HasSubPids => _subPids != null;

        /// <summary>
        /// 兼容旧产品逻辑使用，当前等价于 <see cref="ProductType"/> 的布尔包装。
        /// </summary>
        [JsonIgnore]
        public bool IsComboProduct => ProductType == ProductType.Combo;

        /// <summary>
        /// 根据 key（key 可以是 PID 或产品名称）获取 PID
        /// 未指定语言时使用默认语言（zh-CN）
        /// </summary>
        /// <param name="key">Key（PID 或产品名称）</param>
        /// <param name="cultureInfo">语言化信息</param>
        /// <returns>PID（如果找到），否则返回 0</returns>
        public int GetPidForKey(string key, CultureInfo cultureInfo = null)
        {
            // Mappings are checked before the key is read as a number, so a mapping that yields a
            // positive PID wins. Example: key "1024" with no mapping returns 1024, while "0", "-5"
            // or a name with no mapping returns 0. The dictionary this class creates compares keys
            // case-sensitively, while the one Clone builds ignores case.
            if (string.IsNullOrEmpty(key))
                return 0;

            // Check key mapping
            if (KeyPidMappings != null && KeyPidMappings.TryGetValue(key, out var mapping))
            {
                // A mapping that yields 0 or less for the language does not end the search; the
                // key is then tried as a number.
                var resolvedPid = mapping.GetPidForLanguage(cultureInfo ?? LanguageMappingHelper.CreateCulture("zh-CN"));
                if (resolvedPid > 0)
                    return resolvedPid;
            }

            // If key is directly a PID number
            if (int.TryParse(key, out var pid) && pid > 0)
                return pid;

            return 0;
        }

        /// <summary>
        /// 设置 Key 和 PID 的映射关系
        /// </summary>
        /// <param name="key">Key（PID 或产品名称）</param>
        /// <param name="cultureInfo">语言化信息</param>
        /// <param name="pid">PID</param>
        public void SetPidForKey(string key, CultureInfo cultureInfo, int pid)
        {
            // Empty keys and non-positive PIDs are ignored, matching what GetPidForKey treats as
            // not found.
            if (string.IsNullOrEmpty(key) || pid <= 0)
                return;

            // Recreated here in case a caller assigned null to the property.
            if (KeyPidMappings == null)
                KeyPidMappings = new Dictionary<string, KeyPidMappingConfig>();

            if (!KeyPidMappings.TryGetValue(key, out var mapping))
            {
                mapping = new KeyPidMappingConfig { Key = key };
                KeyPidMappings[key] = mapping;
            }

            mapping.SetPidForLanguage(cultureInfo, pid);
        }

        /// <summary>
        /// 创建当前 section 的独立副本
        /// </summary>
        public ProductConfigSection Clone()
        {
            // Each value is copied only when set, so the clone reports the same Has state and
            // falls back to the same defaults.
            var clone = new ProductConfigSection();

            if (HasProductName)
                clone.ProductName = ProductName;
            if (HasLogoPath)
                clone.LogoPath = LogoPath;
            if (HasLoginHelperImagePath)
                clone.LoginHelperImagePath = LoginHelperImagePath;
            if (HasBrandId)
                clone.BrandId = BrandId;
            if (HasBrandName)
                clone.BrandName = BrandName;
            if (HasProductType)
                clone.ProductType = ProductType;
            if (HasVersion)
                clone.Version = Version;
            if (HasFeaturesList)
                clone.FeaturesList = CloneFeaturesList(FeaturesList);
            if (HasCreditsList)
                clone.CreditsList = CloneLocalizedList(CreditsList);
            if (HasPrivilegeDisplay)
                clone.PrivilegeDisplay = PrivilegeDisplay == null ? null : PrivilegeDisplay.Clone();
            if (HasPid)
                clone.Pid = Pid;
            if (HasComboRole)
                clone.ComboRole = ComboRole;
            // A new list, so later edits to either SubPids leave the other unchanged.
            if (HasSubPids)
                clone.SubPids = new List<int>(SubPids);

            // The mappings are copied even though they are not serialized. A null source gives an
            // empty case-sensitive dictionary. Otherwise the copy ignores case and clones each
            // entry, keeping null entries null. Keys differing only by case, such as "Abc" and
            // "abc", make ToDictionary throw.
            clone.KeyPidMappings = KeyPidMappings == null
                ? new Dictionary<string, KeyPidMappingConfig>()
                : KeyPidMappings.ToDictionary(pair => pair.Key,
                    pair => pair.Value == null ? null : pair.Value.Clone(),
                    StringComparer.OrdinalIgnoreCase);

            return clone;
        }

        private static Dictionary<string, List<string>> CloneFeaturesList(Dictionary<string, List<string>> featuresList)
        {
            return CloneLocalizedList(featuresList);
        }

        /// <summary>
        /// 克隆按语言分组的字符串列表集合
        /// </summary>
        private static Dictionary<string, List<string>> CloneLocalizedList(Dictionary<string, List<string>> localizedList)
        {
            // A null input gives an empty dictionary rather than null.
            if (localizedList == null)
                return new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

            // Each list is copied so the clone can be edited on its own, and a null list becomes
            // an empty one. The new dictionary ignores key case, so two keys differing only by
            // case make this throw.
            return localizedList.ToDictionary(pair => pair.Key,
                pair => pair.Value == null ? new List<string>() : new List<string>(pair.Value),
                StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Key 和 PID 的映射关系（不参与序列化）
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, KeyPidMappingConfig> KeyPidMappings { get; set; } = new Dictionary<string, KeyPidMappingConfig>();
    }
}
