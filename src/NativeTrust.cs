/*
 * Checks a file's Authenticode signature with the WinVerifyTrust API and the signer certificate
 * embedded in the file. CompareSignatures reads the signer subject of the file under test,
 * verifies its signature, reads the subject of a reference file and compares the two. It reaches
 * the subject reader and the verifier through public delegate fields, so it uses whatever
 * functions those fields hold at call time. verifyAssemblySignature builds the unmanaged
 * structures the API needs, calls it once to verify and once more to release the state that call
 * created.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public static class NativeTrust
{
    [DllImport(
        "wintrust.dll", 
        CharSet    = CharSet.Unicode,
        SetLastError  = false, 
        EntryPoint = "WinVerifyTrust", 
        ExactSpelling = true
    )]
    static extern int WinVerifyTrust(
        IntPtr       hwnd,
        [MarshalAs(UnmanagedType.LPStruct)] 
        Guid         pgActionID,
        IntPtr       pWVTData
    );
    /// <summary>
    /// A settable field rather than a method, so assigning a different function changes the
    /// verification step of every later CompareSignatures call in the process.
    /// </summary>
    public static Func<string, bool> IsSignedFile = new Func<string, bool>(verifyAssemblySignature);
    public static Func<string, string> ReadSubject = new Func<string, string>(getCertificateSubject);
    static readonly Guid wintrust_action_generic_verify_v2 = new Guid(StringResources.Lookup(2038764669));
#pragma warning disable IDE1006 // Naming Styles
    /// <summary>Try to verify that the <paramref name="assemblyPath"/> file
    /// has a valid signature.
    /// Also check that the signer's certificate has the same subject as the
    /// <paramref name="referencePath"/> file.</summary>
    /// <param name="assemblyPath">The path to the <c>.exe</c> or <c>.dll</c>
    /// file, the signature of which should be checked.</param>
    /// <param name="referencePath">The path of the <c>.exe</c> or
    /// <c>.dll</c> file which has a known authentic signature.</param>
    /// <returns>Zero if successful. Non-zero if the signature was present
    /// but could not be verified, or if the file could not be loaded.
    /// </returns>
    public static authenticode_error CompareSignatures(
        string assemblyPath, string referencePath)
    {
        // The order of checks decides which error is reported: a file with no readable certificate
        // yields DestinationHasNoCertSubject before any trust check runs, and the reference file
        // is read only after the file under test passes verification.
        string assemblySubject = ReadSubject(assemblyPath);
        if (assemblySubject == null)
            return authenticode_error.DestinationHasNoCertSubject;
        if (!IsSignedFile(assemblyPath))
            return authenticode_error.VerificationFail;
        // Obtain the original
        string originalSubject = ReadSubject(referencePath);
        if (originalSubject == null)
            return authenticode_error.SourceHasNoCertSubject;
        // Subjects are compared as whole distinguished-name strings, ignoring case.
        if (!string.Equals(assemblySubject, originalSubject,
            StringComparison.OrdinalIgnoreCase))
            return authenticode_error.CertSubjectDiffers;
        return 0;
    }
#pragma warning restore IDE1006 // Naming Styles
    static string getCertificateSubject(string path)
    {
        try
        {
            // CreateFromSignedFile reads the signer certificate from the file's signature and
            // throws for an unsigned or unreadable file; only these two exception types become a
            // null result, and any other exception reaches the caller.
            var cert = X509Certificate.CreateFromSignedFile(path);
            var cert2 = new X509Certificate2(cert);
            return cert2.Subject;
        }
        catch(CryptographicException)
        {
        }
        catch (IOException)
        {
        }
        return null;
    }
    struct TrustData
    {
        public uint size;
        public IntPtr policyData;
        public IntPtr clientData;
        public uint uiChoice;
        public uint revocationChecks;
        public uint unionChoice;
        public IntPtr fileInfoPointer;
        public uint stateAction;
        public IntPtr stateData;
        public IntPtr urlReference;
        public uint providerFlags;
        public uint uiContext;
        public IntPtr signatureSettings;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct TrustFileInfo
    {
        public uint size;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string filePath;
        public IntPtr fileHandle;
        public IntPtr reserved;
    }

    static bool verifyAssemblySignature(string path)
    {
        var wfd = new TrustFileInfo();
        wfd.filePath = path;
        wfd.size = (uint)Marshal.SizeOf(typeof(TrustFileInfo));

        // The file-info block goes to unmanaged memory because the trust data refers to it by
        // pointer, and it must stay allocated until the second API call returns.
        var voidInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TrustFileInfo)));
        IntPtr wintrust_data = IntPtr.Zero;
        try
        {
            Marshal.StructureToPtr(wfd, voidInfo, false);

            var wd = new TrustData();
            wd.size = (uint)Marshal.SizeOf(typeof(TrustData));
            wd.uiChoice = 2; // WTD_UI_NONE;
            wd.revocationChecks = 0;
            wd.unionChoice = 1; //WTD_CHOICE_FILE;
            wd.fileInfoPointer = voidInfo;
            wd.stateAction = 1; //WTD_STATEACTION_VERIFY;
            wd.providerFlags = 0x00001000;

            wintrust_data = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TrustData)));
            Marshal.StructureToPtr(wd, wintrust_data, false);

            var ret = WinVerifyTrust(IntPtr.Zero, wintrust_action_generic_verify_v2, wintrust_data);
            // The block is read back because the verify call writes a state handle into it; the
            // close call needs that handle to release what verify allocated, and the close call's
            // own result is ignored.
            var fromCallee = (TrustData)Marshal.PtrToStructure(wintrust_data, typeof(TrustData));
            fromCallee.stateAction = 2; //WTD_STATEACTION_CLOSE;
            Marshal.StructureToPtr(fromCallee, wintrust_data, false);
            WinVerifyTrust(IntPtr.Zero, wintrust_action_generic_verify_v2, wintrust_data);
            // WinVerifyTrust returns zero only for a present, trusted signature, and every other
            // code becomes false.
            return ret == 0;
        }
        finally
        {
            if (wintrust_data != IntPtr.Zero)
                Marshal.FreeHGlobal(wintrust_data);
            // DestroyStructure frees the unmanaged copy of filePath that StructureToPtr made, and
            // only then is the block itself freed.
            Marshal.DestroyStructure(voidInfo, typeof(TrustFileInfo));
            Marshal.FreeHGlobal(voidInfo);
        }
    }
}
