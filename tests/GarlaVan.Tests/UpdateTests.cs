/*
 * GalveRio's update check against an HttpListener on 127.0.0.1 that answers as the update server,
 * with the tip shown over a form that runs on its own UI thread, as MainForm does.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GarlaVan;
using Xunit;

public class UpdateTests : IDisposable
{
    private readonly HttpListener server = new HttpListener();
    private readonly string dir = Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"));
    private readonly string xml;
    /// <summary>
    /// The random name keeps the downloaded file in the temp folder apart from other runs. The
    /// upgrade test deletes it.
    /// </summary>
    private readonly string fileName = "upd" + Guid.NewGuid().ToString("N") + ".exe";
    /// <summary>
    /// Set by Check on the test thread and read by the server thread on each request.
    /// </summary>
    private string answer = "{}";
    /// <summary>
    /// Bytes served at /update/ plus fileName. They stay empty unless the upgrade test sets them.
    /// </summary>
    private byte[] file = new byte[0];
    private Form form;
    private readonly Thread ui;

    public UpdateTests()
    {
        Directory.CreateDirectory(dir);
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        new Thread(Serve) { IsBackground = true }.Start();

        xml = Path.Combine(dir, "update.xml");
        // The update XML points GalveRio at the local server, and its endpoint path must match the
        // one Serve checks.
        File.WriteAllText(xml, "<update><row updateUrl=\"http://127.0.0.1:" + port + "/getnewest2_7_18.do\" /></update>");

        // The constructor blocks until the form is shown, so SetParentForm and every later Invoke
        // have a live window handle.
        ManualResetEvent shown = new ManualResetEvent(false);
        ui = new Thread(() =>
        {
            form = new Form();
            form.Shown += (s, e) => shown.Set();
            Application.Run(form);
        });
        // A Windows Forms UI thread needs a single-threaded apartment.
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        Assert.True(shown.WaitOne(10000));
        GalveRio.SetParentForm(form);
    }

    private void Serve()
    {
        try
        {
            while (true)
            {
                HttpListenerContext ctx = server.GetContext();
                string path = ctx.Request.Url.AbsolutePath;
                // Anything other than the file path, or the update endpoint with name=DevHelper,
                // gets an empty JSON object.
                byte[] body = path == "/update/" + fileName ? file
                    : Encoding.UTF8.GetBytes(path == "/getnewest2_7_18.do" && ctx.Request.QueryString["name"] == "DevHelper" ? answer : "{}");
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }
        catch (Exception)
        {
            // server stopped
        }
    }

    /// <summary>Offers the version and waits until the check ends or shows its tip.</summary>
    private UpdateTip Check(string version)
    {
        // version is inserted unquoted, so it arrives as a JSON number. downloadUrl is a server
        // path ending in fileName.
        answer = "{\"version\":" + version + ",\"downloadUrl\":\"/update/" + fileName + "\",\"updateContent\":\"fixes\"}";
        // 1.4 is the current version that the offered version is compared against.
        GalveRio.StartCheckUpdate(xml, "DevHelper", 1.4);
        for (int i = 0; i < 200; i++)
        {
            // OpenForms is read on the UI thread, through form.Invoke.
            UpdateTip tip = (UpdateTip)form.Invoke(new Func<UpdateTip>(() => Application.OpenForms.OfType<UpdateTip>().FirstOrDefault()));
            // Polls every 50 ms for up to 200 rounds, about ten seconds. It returns the tip once
            // one is shown, or null once the check ends without one.
            if (tip != null || GalveRio.CheckUpdateEnd())
            {
                return tip;
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException();
    }

    private static string Text(UpdateTip tip, string control)
    {
        // The control is found by name and read on the tip's own thread.
        return (string)tip.Invoke(new Func<string>(() => tip.Controls[control].Text));
    }

    private static void Click(UpdateTip tip, string button)
    {
        tip.Invoke(new Action(() => ((Button)tip.Controls[button]).PerformClick()));
        // Waits, as Check does, for the click to end the check before asserting that it ended.
        for (int i = 0; i < 200 && !GalveRio.CheckUpdateEnd(); i++)
        {
            Thread.Sleep(50);
        }
        Assert.True(GalveRio.CheckUpdateEnd());
    }

    [Fact]
    public void NewerVersionShowsTip()
    {
        UpdateTip tip = Check("1.5");
        Assert.NotNull(tip);
        Assert.Contains("DevHelper", Text(tip, "labelTitle"));
        Assert.Contains("1.4", Text(tip, "labelCurrent"));
        Assert.Contains("1.5", Text(tip, "labelNew"));
        Assert.Equal("fixes", Text(tip, "txtLog"));
        Assert.True(GalveRio.IsHaveNewVersion());
        Click(tip, "btnCancel");
    }

    [Fact]
    public void IgnoredVersionIsNotOfferedAgain()
    {
        // After 1.5 is ignored, a new offer of 1.5 ends with no tip, while 1.6 is still offered.
        Click(Check("1.5"), "btnIgnore");
        Assert.Null(Check("1.5"));
        Assert.False(GalveRio.IsHaveNewVersion());
        UpdateTip later = Check("1.6");
        Assert.NotNull(later);
        Click(later, "btnCancel");
    }

    [Fact]
    public void UpgradeDownloadsAndStartsFile()
    {
        string marker = Path.Combine(dir, "started.txt");
        // Compiles a tiny executable whose only effect is writing the marker file, so the test can
        // tell the download was started.
        CompilerParameters options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(dir, "updater.exe") };
        CompilerResults built = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(options,
            "class P { static void Main() { System.IO.File.WriteAllText(@\"" + marker + "\", \"ok\"); } }");
        Assert.Empty(built.Errors);
        file = File.ReadAllBytes(options.OutputAssembly);

        Click(Check("1.5"), "btnUpgrade");
        // The upgrade saves the download in the temp folder under its server name.
        string local = Path.Combine(Path.GetTempPath(), fileName);
        try
        {
            Assert.Equal(file, File.ReadAllBytes(local));
            for (int i = 0; i < 200 && !File.Exists(marker); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(File.Exists(marker));
            // Updateing is expected to report true once the upgrade has launched the file.
            Assert.True(GalveRio.Updateing());
        }
        finally
        {
            File.Delete(local);
        }
    }

    [Fact]
    public void SameVersionShowsNothing()
    {
        // An offer equal to the current version ends the check with no tip.
        Assert.Null(Check("1.4"));
        Assert.True(GalveRio.CheckUpdateEnd());
        Assert.False(GalveRio.IsHaveNewVersion());
    }

    public void Dispose()
    {
        // Cleared first, so GalveRio no longer refers to the form that is about to close.
        GalveRio.SetParentForm(null);
        // Closing the form on its own thread ends Application.Run, so the UI thread exits and Join
        // returns.
        form.Invoke(new Action(form.Close));
        ui.Join(10000);
        server.Close();
        Directory.Delete(dir, true);
    }
}
