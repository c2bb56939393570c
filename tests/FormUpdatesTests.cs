/*
 * xUnit tests drive the Updates and Buy License dialogs through their buttons, against a stub
 * vendor server given by VENDOR_URL. Settings.Default and the current directory are shared by the
 * whole process, so parallel runs are disabled. The constructor also resets the settings before
 * each test. Answer records and closes the dialogs that a check opens. OpenedUrl waits for the
 * file that records a URL handed to the browser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ScreenCamera;
using ScreenCamera.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FormUpdatesTests
{
    // The test command starts stubs/vendor_server.py there, with the latest version 1.1.0.
    static readonly string Server = Environment.GetEnvironmentVariable("VENDOR_URL");
    /// <summary>
    /// Nothing normally listens on loopback port 1, so requests there fail to connect at once.
    /// </summary>
    const string NothingListening = "http://127.0.0.1:1/";
    const string ConnectionFailed = "|Could not connect to the server. Please check your Internet connection.";
    const string UpdateReady = "New version|A new version is available. Download it now?";

    /// <summary>
    /// xUnit creates a new instance per test, so this undoes the settings that earlier tests
    /// changed.
    /// </summary>
    public FormUpdatesTests()
    {
        Settings.Default.sLanguage = "en";
        Settings.Default["sServerUrl"] = Server;
        Settings.Default["sHF"] = "sample-token";
        Settings.Default["AppVersion"] = "1.0.0";
        // File.Delete ignores a missing file, and clearing it here means a later read sees only
        // this test's URL.
        File.Delete("opened-urls.txt");
    }

    static FormUpdates Shown()
    {
        FormUpdates form = new FormUpdates();
        form.Show();
        return form;
    }

    /// <summary>
    /// Controls[name] returns null for an unknown name, which would make PerformClick throw
    /// NullReferenceException.
    /// </summary>
    static void Click(Form form, string button)
    {
        ((Button)form.Controls[button]).PerformClick();
    }

    // Runs act while a timer answers each dialog that opens over the Updates dialogs: a message
    // box is recorded as "caption|text", another form by its type name; each is closed with reply.
    static List<string> Answer(Action act, DialogResult reply)
    {
        List<string> seen = new List<string>();
        List<Form> answered = new List<Form>();
        // A Windows Forms timer ticks on the UI thread, also inside a modal dialog's nested
        // message loop, so it can close the dialogs that act is blocked on.
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (sender, e) =>
        {
            // ToArray snapshots OpenForms because closing forms changes it during the loop. Except
            // skips forms answered on an earlier tick that have not closed yet.
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => !(form is FormUpdates)).Except(answered).ToArray())
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                // Only forms with a private msgbox_text field are recorded as caption|text; an
                // empty caption gives entries like "|Could not connect…".
                seen.Add(text == null ? form.GetType().Name : form.Text + "|" + text.GetValue(form));
                answered.Add(form);
                // Setting DialogResult on a modal form closes it and makes its ShowDialog return
                // reply.
                form.DialogResult = reply;
            }
        };
        timer.Start();
        act();
        timer.Dispose();
        return seen;
    }

    static string OpenedUrl()
    {
        // Polls at most 50 times, 100 ms apart, so about five seconds. If the file never appears,
        // ReadAllText throws FileNotFoundException.
        for (int i = 0; i < 50 && !File.Exists("opened-urls.txt"); i++)
            Thread.Sleep(100);
        return File.ReadAllText("opened-urls.txt").Trim();
    }

    [Fact]
    public void StartShowsTheTextsOfLangIniInTheLanguageAndMinusOneForAMissingKey()
    {
        string cwd = Directory.GetCurrentDirectory();
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        File.WriteAllText(Path.Combine(dir, "lang.ini"), "[en]\nIDD_TMP3058=Updates\n[de]\nIDD_TMP3058=Aktualisierungen\n");
        Settings.Default.sLanguage = "de";
        // The current directory is switched so the form reads this lang.ini. The finally block
        // restores it for the other tests.
        Directory.SetCurrentDirectory(dir);
        try
        {
            using (FormUpdates form = Shown())
            {
                Assert.Equal("Aktualisierungen", form.Text);
                // This lang.ini has no key for button3, so its text falls back to -1.
                Assert.Equal("-1", form.Controls["button3"].Text);
            }
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
        }
    }

    [Fact]
    public void OkClosesTheDialog()
    {
        FormUpdates form = Shown();
        Assert.Equal("Check for update", form.Controls["button3"].Text);
        Click(form, "button1");
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void ReadValueFollowsTheIniRules()
    {
        string ini = Path.GetTempFileName();
        // " [en]" with a leading space is not a header, so a=spaced lies outside en. In the real
        // [en], a=b=c matches first and splits at the first '=', giving "b=c", while a=second is
        // ignored. "bare" has no '=', and "[de] " has a trailing space, so both return the default
        // -1.
        File.WriteAllLines(ini, new[] { " [en]", "a=spaced", "[en]", "a=b=c", "a=second", "bare", "[de] ", "d=1" });
        FormUpdates form = new FormUpdates();
        Assert.Equal("b=c", form.READ_VALUE("en", "a", ini));
        Assert.Equal("-1", form.READ_VALUE("en", "bare", ini, "-1"));
        Assert.Equal("-1", form.READ_VALUE("de", "d", ini, "-1"));
    }

    [Fact]
    public void BuyLicenseOrderButtonHandsTheOrderPageToTheBrowser()
    {
        using (FormBuyLicense form = new FormBuyLicense())
        {
            form.Show();
            Click(form, "button2");
        }
        Assert.Equal(Server + "order.asp", OpenedUrl());
    }

    [Fact]
    public void CheckShowsWhatTheLicenceServerAnswers()
    {
        FormUpdates form = Shown();
        Action check = () => Click(form, "button3");
        // With the default token the server reports expired updates; after OK the Buy License form
        // follows.
        Assert.Equal(new[] { "|Your year of free updates is over. Please renew your license to update.", "FormBuyLicense" },
            Answer(check, DialogResult.OK));
        Settings.Default["sHF"] = "";
        Assert.Equal(new[] { "|An error occurred while checking your license." }, Answer(check, DialogResult.OK));
        Settings.Default["sServerUrl"] = NothingListening;
        Assert.Equal(new[] { ConnectionFailed }, Answer(check, DialogResult.OK));
    }

    [Fact]
    public void UpdateReadyAndYesHandsTheDownloadToTheBrowserAndCloses()
    {
        FormUpdates form = Shown();
        Assert.Equal(new[] { UpdateReady }, Answer(form.CheckForUpdate, DialogResult.Yes));
        // The close may wait on queued messages, so messages are pumped for up to one second.
        for (int i = 0; i < 50 && !form.IsDisposed; i++)
        {
            Thread.Sleep(20);
            Application.DoEvents();
        }
        Assert.True(form.IsDisposed);
        Assert.StartsWith(Server + "download/", OpenedUrl());
    }

    [Fact]
    public void UpdateCheckAnswersNoNotReadyAndNoConnection()
    {
        FormUpdates form = Shown();
        Assert.Equal(new[] { UpdateReady }, Answer(form.CheckForUpdate, DialogResult.No));
        // Messages are pumped for half a second so that any queued close would have run before
        // asserting the form stayed open.
        for (int i = 0; i < 10; i++)
        {
            Thread.Sleep(50);
            Application.DoEvents();
        }
        Assert.False(form.IsDisposed);
        Assert.False(File.Exists("opened-urls.txt"));
        // Matching the stub's latest version 1.1.0 leaves nothing newer to offer.
        Settings.Default["AppVersion"] = "1.1.0";
        Assert.Equal(new[] { "|No update is available yet. Please try again later." }, Answer(form.CheckForUpdate, DialogResult.OK));
        Settings.Default["sServerUrl"] = NothingListening;
        Assert.Equal(new[] { ConnectionFailed }, Answer(form.CheckForUpdate, DialogResult.OK));
    }
}
