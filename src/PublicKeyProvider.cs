using System;
using System.Security.Cryptography;
internal static class PublicKeyProvider {
    public static bool IsEnabled() {
        return true;
    }
    public static bool TryGetPublicKey(string key, out System.Security.Cryptography.RSAParameters result) {
        result = default(System.Security.Cryptography.RSAParameters);
        if (key == StringResources.Lookup(2038770410) && PublicKeyProvider.IsEnabled()) {
            result = new System.Security.Cryptography.RSAParameters {
                Modulus = System.Convert.FromBase64String(StringResources.Lookup(2038770403)),
                Exponent = System.Convert.FromBase64String(StringResources.Lookup(2038769946))
            };
            return true;
        }
        return false;
    }
}
