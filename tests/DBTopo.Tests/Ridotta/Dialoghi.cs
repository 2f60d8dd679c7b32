using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DBTopo.Tests.Ridotta
{
    /// <summary>
    /// Does, in order, what the user does in the modal windows the code under test opens on this
    /// thread: a message box's button, a file chosen in a file dialog, a form's controls. Keeps
    /// "title: text" of every message box; one that no step expects is closed after a second
    /// with its last button (No, Cancel, OK) and kept as "INATTESO title: text"; after half a minute with no step
    /// taken, the modal windows left are closed and kept as "SCADUTO title", so that a test fails and ends.
    /// </summary>
    sealed class Dialoghi : IDisposable
    {
        public sealed class Passo
        {
            public Func<Form, bool> Accetta;
            public Action<Form> Fai;
        }

        readonly Timer timer = new Timer { Interval = 100 };
        readonly Queue<Passo> passi;
        readonly Dictionary<Form, int> attese = new Dictionary<Form, int>();
        public readonly List<string> Messaggi = new List<string>();
        DateTime ultimoPasso = DateTime.Now;

        public Dialoghi(params Passo[] passi)
        {
            this.passi = new Queue<Passo>(passi);
            timer.Tick += (s, e) => Rispondi();
            timer.Start();
        }

        public bool Finiti => passi.Count == 0;

        void Rispondi()
        {
            List<Form> modali = Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && !f.IsDisposed).Reverse().ToList();
            if (modali.Count > 0 && (DateTime.Now - ultimoPasso).TotalSeconds > 30)
            {
                Messaggi.Add("SCADUTO " + modali[0].Text);
                if (IsMessaggio(modali[0])) Bottoni(modali[0]).Last().PerformClick(); else modali[0].Close();
                return;
            }
            foreach (Form form in modali)
            {
                if (passi.Count > 0 && passi.Peek().Accetta(form))
                {
                    Passo passo = passi.Dequeue();
                    ultimoPasso = DateTime.Now;
                    if (IsMessaggio(form)) Messaggi.Add(Testo(form));
                    // after the tick: what the step opens runs its own modal loop, where this timer must tick again
                    form.BeginInvoke(new Action(() => passo.Fai(form)));
                    return;
                }
                if (!IsMessaggio(form)) continue;
                attese[form] = attese.TryGetValue(form, out int n) ? n + 1 : 1;
                if (attese[form] < 10) continue;
                Messaggi.Add("INATTESO " + Testo(form));
                Bottoni(form).Last().PerformClick();
                return;
            }
        }

        static bool IsMessaggio(Form form) => form.GetType().Name == "MessageBoxForm";

        static string Testo(Form form) =>
            form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form);

        static IEnumerable<Button> Bottoni(Control padre) => Risposte.Controlli(padre).OfType<Button>();

        /// <summary>The button with this text in a message box (or any modal window).</summary>
        public static Passo Premi(string bottone) => new Passo
        {
            Accetta = f => Bottoni(f).Any(b => b.Text.Replace("&", "") == bottone),
            Fai = f => Bottoni(f).First(b => b.Text.Replace("&", "") == bottone).PerformClick()
        };

        /// <summary>In an open or save file dialog, the file's full path typed as its name, then Open or Save.</summary>
        public static Passo File(string percorso) => new Passo
        {
            Accetta = f => f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm",
            Fai = f =>
            {
                object dialogo = f.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                Func<string, object> campo = n => typeof(FileDialog).GetField(n, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialogo);
                ((ComboBox)campo("fileNameComboBox")).Text = percorso;
                ((Button)campo("openSaveButton")).PerformClick();
            }
        };

        /// <summary>In the modal form of the add-in with this class name, what the user does.</summary>
        public static Passo In(string classe, Action<Form> azione) => new Passo { Accetta = f => f.GetType().Name == classe, Fai = azione };

        /// <summary>A control of a form by its name.</summary>
        public static T Controllo<T>(Form form, string nome) where T : Control => (T)form.Controls.Find(nome, true).Single();

        public void Dispose() => timer.Dispose();
    }
}
