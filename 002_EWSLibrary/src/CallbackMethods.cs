using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace EWSLibrary
{
    public static class CallbackMethods
    {
        // 서버 인증서 검증: 오류가 없거나, 체인의 오류가 신뢰할 수 없는 루트(사내 Exchange 서버의 자체 서명 인증서)뿐이면 허용
        public static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;
            if (sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors || chain == null)
                return false;
            foreach (X509ChainStatus status in chain.ChainStatus)
            {
                if (status.Status != X509ChainStatusFlags.NoError && status.Status != X509ChainStatusFlags.UntrustedRoot)
                    return false;
            }
            return true;
        }
    }
}
