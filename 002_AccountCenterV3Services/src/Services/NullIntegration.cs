/*
 * Adapts an optional host-supplied IRequestExternalAccountInfo into two lookups that never throw:
 * external account info and a license key. When the host interface is absent, throws, or returns
 * nothing usable, the methods fall back to null and an empty string. The shared Instance comes
 * from the private constructor, which sets no host interface, so through Instance both lookups
 * always return these fallbacks.
 */
using AccountCenterV3.Models;
using AccountCenterV3.Services.Interfaces;

namespace AccountCenterV3.Services.Services
{
    /// <summary>
    /// 默认NoOp集成实现，宿主未提供实现时返回空结果
    /// </summary>
    internal sealed class NullIntegration
    {
        public static readonly NullIntegration Instance = new NullIntegration();

        private NullIntegration()
        {
            Logger = new DefaultLogger();
        }

        public NullIntegration(ILogger logger, IRequestExternalAccountInfo requestExternalAccountInfo)
        {
            // A null logger is replaced by a file-based DefaultLogger, so Logger is never null
            // after either constructor.
            Logger = logger ?? new DefaultLogger();
            RequestExternalAccountInfo = requestExternalAccountInfo;
        }

        public ILogger Logger { get; private set; }

        public IRequestExternalAccountInfo RequestExternalAccountInfo { get; private set; }

        public ExternalAccountInfo ResolveExternalAccountInfo()
        {
            if (RequestExternalAccountInfo != null)
            {
                try
                {
                    var externalInfo = RequestExternalAccountInfo.RequestAccountInfo();
                    if (externalInfo != null)
                    {
                        return externalInfo;
                    }
                }
                catch
                {
                    // 忽略宿主层异常，保持默认NoOp行为
                }
            }

            return null;
        }

        public string ResolveLicenseKey(string email, string passwordOrRegCode)
        {
            if (RequestExternalAccountInfo != null)
            {
                try
                {
                    var externalInfo = RequestExternalAccountInfo.RequestLicenseKey(email, passwordOrRegCode);
                    // A result whose LicenseKey is null, empty or whitespace counts as no result
                    // and gives string.Empty, never null.
                    if (externalInfo != null && !string.IsNullOrWhiteSpace(externalInfo.LicenseKey))
                    {
                        return externalInfo.LicenseKey;
                    }
                }
                catch
                {
                    // 忽略宿主层异常，保持默认NoOp行为
                }
            }

            return string.Empty;
        }
    }
}
