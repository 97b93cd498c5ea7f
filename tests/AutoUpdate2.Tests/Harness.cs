/*
 * Gives each update test a fresh working directory, a local HTTP server and a WinForms loop that
 * answers message boxes. A test fills Files through Serve or ServePackage, then calls Check, which
 * queues the action on one shared STA thread and blocks until RunLoop has run it, recorded each
 * box in Boxes and closed the loop. The listener thread logs each request in Requests.
 */
using AutoUpdaterDotNET;
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoUpdate2.Tests
{
    public class Box
    {
        public string Caption, Text;
        public MessageBoxButtons Buttons;
    }

    /// <summary>
    /// Each test: a fresh working directory, the update files served from 127.0.0.1, and the static
    /// state that a process keeps between update checks put back as at start.
    /// </summary>
    public abstract class Harness : IDisposable
    {
        private static readonly BlockingCollection<Action> uiThread = StartUiThread();
        private static readonly Lazy<byte[]> package = new Lazy<byte[]>(CompilePackage);
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Keyed by URL path without query; a path not present is answered with 404.
        /// </summary>
        protected readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        protected readonly List<string> Requests = new List<string>();
        protected readonly string Root;
        protected readonly List<Box> Boxes = new List<Box>();
        /// <summary>
        /// True when the loop ended without the timer closing the form, so the code under test
        /// ended it.
        /// </summary>
        protected bool ExitedByItself;

        protected Harness()
        {
            // Tests write version, version.xml and env as relative paths, so each gets an empty
            // directory.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            AutoUpdater.InstalledVersion = null;
            // Puts AutoUpdateHelper's private static _versionFileName back to "version", the file
            // the tests use, since statics outlive each test.
            typeof(AutoUpdateHelper).GetField("_versionFileName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "version");

            // Port 0 gets a free port from the system; the probe is stopped so HttpListener can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(Root + "/");
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();

        private void Listen()
        {
            // Once Dispose has closed the listener, GetContext throws and the filter ends the
            // thread quietly; errors while still listening are not caught.
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    lock (Requests) Requests.Add(context.Request.Url.PathAndQuery);
                    // Matching on AbsolutePath lets a URL with a query, such as ?t=..., still find
                    // its file.
                    if (Files.TryGetValue(context.Request.Url.AbsolutePath, out var body))
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception) when (!listener.IsListening)
            {
            }
        }

        /// <summary>
        /// Example: Xml("99.0") gives
        /// &lt;UpdateInfo&gt;&lt;Version&gt;99.0&lt;/Version&gt;&lt;Url&gt;&lt;/Url&gt;&lt;/UpdateInfo&gt;;
        /// extra adds elements such as Checksum or Mandatory.
        /// </summary>
        protected static string Xml(string version, string url = "", string extra = "") =>
            $"<UpdateInfo><Version>{version}</Version><Url>{url}</Url>{extra}</UpdateInfo>";

        protected string Serve(string path, string text)
        {
            Files[path] = Encoding.UTF8.GetBytes(text);
            return Root + path;
        }

        /// <summary>Serves a managed exe that, once started, leaves a file beside itself; returns its URL.</summary>
        protected string ServePackage(out string ranMarker)
        {
            var name = Guid.NewGuid().ToString("N") + ".exe";
            // The package writes its own path plus .ran, and the stub saves downloads in the temp
            // folder under the URL's file name, so the marker lands here; a fresh name keeps old
            // markers from counting.
            ranMarker = Path.Combine(Path.GetTempPath(), name + ".ran");
            Files["/" + name] = package.Value;
            return Root + "/" + name;
        }

        protected static string PackageMd5 =>
            BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(package.Value)).Replace("-", "");

        private static byte[] CompilePackage()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");
            var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = path },
                "class P { static void Main() { System.IO.File.WriteAllText(System.Reflection.Assembly.GetEntryAssembly().Location + \".ran\", \"\"); } }");
            Assert.Empty(result.Errors);
            return File.ReadAllBytes(path);
        }

        protected static bool Appears(string file)
        {
            // Polls every 100 ms, 300 times at most, about 30 seconds, for a file written by
            // another process.
            for (var i = 0; i < 300 && !File.Exists(file); i++) Thread.Sleep(100);
            return File.Exists(file);
        }

        /// <summary>
        /// Runs <paramref name="start"/> inside a WinForms message loop on an STA thread,
        /// answers each message box (Yes or No as <paramref name="accept"/> says, else its only button)
        /// and closes the form once no box has been open for two seconds, unless the code ended the loop first.
        /// </summary>
        protected void Check(Action start, bool accept = true)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            // The action runs on the shared UI thread; any exception is handed back and rethrown
            // wrapped on the test thread.
            uiThread.Add(() =>
            {
                try
                {
                    error = RunLoop(start, accept);
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
            if (error != null) throw new Exception("StartCheck failed", error);
        }

        private Exception RunLoop(Action start, bool accept)
        {
            Exception error = null;
            var form = new Form();
            // A box answered on one tick may still be open on the next; seen keeps it from being
            // recorded twice.
            var seen = new HashSet<Form>();
            var quiet = DateTime.Now;
            var closedByTest = false;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                if (box != null)
                {
                    quiet = DateTime.Now;
                    if (!seen.Add(box)) return;
                    // Reads private fields of Mono's message box form for its buttons and text.
                    var buttons = (MessageBoxButtons)Field(box, "msgbox_buttons");
                    Boxes.Add(new Box { Caption = box.Text, Text = (string)Field(box, "msgbox_text"), Buttons = buttons });
                    // Setting DialogResult closes the modal box: OK for one-button boxes, Yes or
                    // No from accept for YesNo boxes.
                    box.DialogResult = buttons != MessageBoxButtons.YesNo ? DialogResult.OK : accept ? DialogResult.Yes : DialogResult.No;
                }
                else if ((DateTime.Now - quiet).TotalSeconds > 2)
                {
                    // Two seconds with no box open: the harness ends the loop itself and notes
                    // that it did.
                    closedByTest = true;
                    form.Close();
                }
            };
            // Mono's Application.MessageLoop is false until the loop runs, which is after Load.
            form.Load += (s, e) => form.BeginInvoke(new Action(() =>
            {
                timer.Start();
                // Kept and returned after the loop, so a failing start still leaves the timer to
                // close the form.
                try { start(); } catch (Exception ex) { error = ex; }
                quiet = DateTime.Now;
            }));
            Application.Run(form);
            timer.Dispose();
            ExitedByItself = !closedByTest;
            return error;
        }

        /// <summary>
        /// One STA thread runs every message loop, as in a program: Mono's WinForms posts async
        /// completions to the first thread that ran one.
        /// </summary>
        private static BlockingCollection<Action> StartUiThread()
        {
            var queue = new BlockingCollection<Action>();
            var thread = new Thread(() =>
            {
                foreach (var work in queue.GetConsumingEnumerable()) work();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }

        private static object Field(Form box, string name) =>
            box.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
    }
}
