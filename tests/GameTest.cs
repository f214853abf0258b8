/*
 * Gives every engine test a clean process state. The constructor creates a unique temp data
 * folder, clears the test user variables, resets the engine and seeds Unity's random. Dispose
 * resets the engine again, restores console output and deletes the folder. The first test
 * constructed starts the scoreboard process and waits until it accepts connections. Only then are
 * the proxy and certificate settings set for the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts from a fresh persistent data folder, a fresh engine and a fixed random seed.
/// The scoreboard stand-in runs once for the whole run on a free loopback port, reached through the
/// proxy setting as the game reaches it, its certificate trusted through SSL_CERT_FILE.
/// </summary>
[Collection("engine")]
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Lazy runs StartScoreboard at most once per process, so every later test reuses the same
    /// port.
    /// </summary>
    private static readonly Lazy<int> s_ServerPort = new Lazy<int>(StartScoreboard);
    private readonly string m_DataPath;
    private TextWriter m_ConsoleBefore;

    protected GameTest()
    {
        m_DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(m_DataPath);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", m_DataPath);
        Environment.SetEnvironmentVariable("FB_TEST_USER_ID", null);
        Environment.SetEnvironmentVariable("FB_TEST_USER_NAME", null);
        // Forces the scoreboard to be running before any test code can reach the network.
        _ = s_ServerPort.Value;
        EngineLoop.Reset();
        UnityEngine.Random.InitState(1234);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        // Set only if CaptureConsole ran, so the real writer is put back.
        if (m_ConsoleBefore != null) Console.SetOut(m_ConsoleBefore);
        // An IOException here is swallowed so cleanup never fails the test.
        try { Directory.Delete(m_DataPath, true); } catch (IOException) { }
    }

    /// <summary>Runs frames until the condition holds, failing after the time limit.</summary>
    protected static void RunUntil(Func<bool> condition, float seconds = 10f)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            // The limit is checked before each step, so a condition already true returns without
            // stepping.
            if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("condition not met");
            EngineLoop.Step();
            System.Threading.Thread.Sleep(1);
        }
    }

    /// <summary>Collects what the game prints from now until the test ends.</summary>
    protected StringWriter CaptureConsole()
    {
        var writer = new StringWriter();
        // ??= keeps the first writer across repeated captures, so Dispose restores the real
        // console, not an earlier capture.
        m_ConsoleBefore ??= Console.Out;
        Console.SetOut(TextWriter.Synchronized(writer));
        return writer;
    }

    protected static void LogInAs(string id, string name)
    {
        Environment.SetEnvironmentVariable("FB_TEST_USER_ID", id);
        Environment.SetEnvironmentVariable("FB_TEST_USER_NAME", name);
    }

    private static int StartScoreboard()
    {
        // Port 0 lets the OS pick a free port, which is then released for the server to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string dll = Path.Combine(AppContext.BaseDirectory, "Scoreboard.dll");
        string cert = Path.Combine(Path.GetTempPath(), "scoreboard-" + port + ".pem");
        var server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{port} --cert \"{cert}\"")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        });
        server.OutputDataReceived += (s, e) => { };
        // Both streams are drained asynchronously so the child never blocks on a full pipe.
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        // An already exited server makes Kill throw InvalidOperationException, which is ignored so
        // the certificate is still deleted.
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { server.Kill(); } catch (InvalidOperationException) { } File.Delete(cert); };
        var clock = Stopwatch.StartNew();
        while (true)
        {
            // Retries every 100 ms; after 30 s the filter stops matching and the SocketException
            // propagates.
            try { using (new TcpClient("127.0.0.1", port)) break; }
            catch (SocketException) when (clock.Elapsed.TotalSeconds < 30) { System.Threading.Thread.Sleep(100); }
        }
        Environment.SetEnvironmentVariable("SSL_CERT_FILE", cert);
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
        return port;
    }
}

/// <summary>
/// Tests in this collection never run in parallel with others.
/// </summary>
[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }
