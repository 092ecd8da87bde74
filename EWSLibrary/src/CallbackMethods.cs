using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace EWSLibrary
{
    /// <summary>
    /// EWSConnect installs this as the process-wide ServicePointManager callback.
    /// </summary>
    public static class CallbackMethods
    {
        // 서버 인증서 검증: 오류가 없을 때만 허용 (신뢰할 수 없는 루트의 자체 서명 인증서도 거부)
        public static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
