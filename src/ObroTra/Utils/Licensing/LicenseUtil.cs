using System;

namespace ObroTra.Utils.Licensing
{
    public static class LicenseUtil
    {
        /// <summary>
        /// The licence data of earlier versions. This program keeps no such store, so there is
        /// none: the signed activation token is its only licence.
        /// </summary>
        public static LicenseData LoadLicense()
        {
            return null;
        }

        /// <summary>
        /// Holder, key and type are given and the subscription, if any, has not ended.
        /// </summary>
        public static bool IsValid(LicenseData data)
        {
            return data != null && !string.IsNullOrEmpty(data.m_emailID) && !string.IsNullOrEmpty(data.m_licenseKey)
                && !string.IsNullOrEmpty(data.m_licenseType)
                && (data.m_subscriptionExpirationTime == DateTime.MinValue || data.m_subscriptionExpirationTime > DateTime.Now);
        }
    }
}
