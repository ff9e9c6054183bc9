using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The machine the programs expect: Mono's registry store in a folder of its own with Windows'
    /// keys laid out, and the browser stand-in on PATH.
    /// </summary>
    internal static class TestPlatform
    {
        public static readonly string Root;
        public static readonly string Work;

        static TestPlatform()
        {
            Root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(Root, "Security.slnx")))
                Root = Path.GetDirectoryName(Root);
            Work = Path.Combine(Path.GetTempPath(), "security-tests-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(Work);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Work, "registry"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Run("sh", Path.Combine(Root, "stubs", "windows-registry.sh"), Root);
        }

        // A part's own build output, in the configuration of these tests.
        public static string BuildFolder(string part)
        {
            string configuration = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
            return Path.Combine(Root, part, "bin", configuration, "net48");
        }

        // Runs a program to its end, from the given folder.
        public static void Run(string program, string arguments, string folder)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments);
            start.UseShellExecute = false;
            start.WorkingDirectory = folder;
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000), program + " did not end");
            }
        }

        public static string NewFolder(string name)
        {
            string folder = Path.Combine(Work, name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// Runs a piece of Windows Forms code on an STA thread and answers the dialogs it opens, one
    /// step a dialog, in order, from a timer of that thread's message loop.
    /// </summary>
    internal class Dialogs
    {
        private readonly Queue<Func<Form, Action>> Steps = new Queue<Func<Form, Action>>();
        public readonly List<string> Messages = new List<string>();

        public Dialogs Then<T>(Action<T> act) where T : Form
        {
            Steps.Enqueue(form =>
            {
                T dialog = form as T;
                if (dialog == null || dialog.DialogResult != DialogResult.None)
                    return null;
                return () => act(dialog);
            });
            return this;
        }

        /// <summary>
        /// Answers the next message box with the button that gives this result.
        /// </summary>
        public Dialogs Answer(DialogResult result)
        {
            return Then<EZMessageBox>(box =>
            {
                Messages.Add(box.Message);
                Click(box, result + "Button");
            });
        }

        public void Run(Action body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                bool pending = false;
                timer.Tick += delegate
                {
                    // The newest open form that the next step is for. Mono does not run a timer's
                    // Tick inside itself, so the step acts from the message queue, where a dialog
                    // it opens still meets the step after it.
                    if (pending || Steps.Count == 0)
                        return;
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).Reverse())
                    {
                        Action act = Steps.Peek()(form);
                        if (act == null)
                            continue;
                        Steps.Dequeue();
                        pending = true;
                        form.BeginInvoke(new Action(() =>
                        {
                            pending = false;
                            try
                            {
                                act();
                            }
                            catch (Exception ex)
                            {
                                error = error ?? ex;
                                form.Close();
                            }
                        }));
                        return;
                    }
                };
                timer.Start();
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    error = error ?? ex;
                }
                timer.Stop();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(60000), "the forms did not close: " + String.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.Name + (f.Visible ? "" : "(hidden)")))
                + "; " + Steps.Count + " step(s) left; messages: " + String.Join(" | ", Messages) + (error == null ? "" : "; " + error));
            if (error != null)
                throw new Exception("UI step failed", error);
            Assert.True(Steps.Count == 0, Steps.Count + " dialog step(s) never came");
        }

        public static Control Find(Control parent, string name)
        {
            Control[] found = parent.Controls.Find(name, true);
            Assert.True(found.Length > 0, "no control " + name + " on " + parent.Name);
            return found[0];
        }

        public static void Click(Control parent, string name)
        {
            ((Button)Find(parent, name)).PerformClick();
        }

        public static void Type(Control parent, string name, string text)
        {
            Find(parent, name).Text = text;
        }
    }

    internal static class Private
    {
        public static object Call(object target, string method, params object[] arguments)
        {
            MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return info.Invoke(target, arguments);
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }
    }
}
