/*
 * Writes a small mailbox and event file, connects EWSClass to it through a file URL with tracing
 * on, and queries it. Each test then checks the lines reported through the connect and query
 * callbacks, which Print collects in order. A separate test checks that the certificate callback
 * decides only from the SSL policy errors it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using EWSLibrary;
using Xunit;

public class EWSTests
{
    readonly List<string> lines = new List<string>();
    readonly EWSClass ews = new EWSClass();
    readonly string server = Path.Combine(Path.GetTempPath(), "exchange-test.txt");

    void Print(int code, string text) => lines.Add($"{code} {text}");

    void Query(string users, string start, string end)
    {
        // minsu has one Busy event with subject and location. jisoo has an all-day OOF event on
        // the 15th and a Busy event on the 17th, which lies outside the windows used below.
        File.WriteAllLines(server, new[] {
            "mailbox|minsu.kim@example.com|김민수",
            "mailbox|jisoo.kim@example.com|김지수",
            "event|minsu.kim@example.com|Busy|2026-12-14 09:00|2026-12-14 10:00|주간 회의|3층|True",
            "event|jisoo.kim@example.com|OOF|2026-12-15 00:00|2026-12-16 00:00",
            "event|jisoo.kim@example.com|Busy|2026-12-17 09:00|2026-12-17 10:00" });
        // The trace argument 1 turns on EWS response tracing, and the first test reads the
        // resulting trace file.
        ews.EWSConnect(NativeCallback.Pointer(new EWSConnectCallback(Print)), "user", "pwd", new Uri(server).AbsoluteUri, 1);
        ews.EWSQuery(NativeCallback.Pointer(new EWSQueryCallback(Print)), users, start, end);
    }

    [Fact]
    public void QueryReportsEventsAndInvalidUsersAndTraces()
    {
        // The trace file is named by the current date and deleted first, so the check below can
        // only match output from this run.
        string trace = @".\\EWSTrace\\" + DateTime.Now.ToString("yyyy-MM-dd") + "_EwsResponse.txt";
        File.Delete(trace);
        // "민수" matches minsu through the display name and "jisoo" matches the address. "kim"
        // matches both mailboxes and is reported as an invalid identity. jisoo's event on the 17th
        // falls outside the 14th to 16th window and is dropped.
        Query("민수,jisoo,kim", "2026-12-14", "2026-12-16");
        Assert.Equal(new[] {
            "2 service connect.",
            "-1 kim is invalid user identity.",
            "0 minsu.kim@example.com;Busy;2026-12-14 09:00:00;2026-12-14 10:00:00;주간 회의;3층;",
            "0 jisoo.kim@example.com;OOF;2026-12-15 00:00:00;2026-12-16 00:00:00;;;" }, lines);
        Assert.Contains("jisoo.kim@example.com|NoError", File.ReadAllText(trace));
    }

    [Fact]
    public void EndBeforeStartGivesStartPlusTwoDays()
    {
        // An end before the start gives a window from the 15th to the 17th at midnight. The Busy
        // event at 17th 09:00 starts after that, so only the OOF line is reported.
        Query("jisoo", "2026-12-15", "2026-12-01");
        Assert.Equal("0 jisoo.kim@example.com;OOF;2026-12-15 00:00:00;2026-12-16 00:00:00;;;", Assert.Single(lines, line => line.StartsWith("0 jisoo")));
    }

    [Fact]
    public void CertificateCallbackRefusesASelfSignedCertificate()
    {
        using RSA key = RSA.Create(2048);
        using X509Certificate2 certificate = new CertificateRequest("CN=exchange.local", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        using X509Chain chain = new X509Chain();
        // With revocation checking off, the chain fails only because its self-signed root is
        // untrusted, not because of network lookups.
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        Assert.False(chain.Build(certificate));
        // Even with a chain that does not build, the callback accepts when no policy errors are
        // passed, because it checks only sslPolicyErrors.
        Assert.True(CallbackMethods.CertificateValidationCallBack(null, certificate, chain, SslPolicyErrors.None));
        Assert.False(CallbackMethods.CertificateValidationCallBack(null, certificate, chain, SslPolicyErrors.RemoteCertificateChainErrors));
        Assert.False(CallbackMethods.CertificateValidationCallBack(null, certificate, chain, SslPolicyErrors.RemoteCertificateNameMismatch));
    }
}
