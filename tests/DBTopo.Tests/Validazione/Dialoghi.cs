using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DBTopo.Tests.Validazione
{
    /// <summary>
    /// Does what the user does in the modal windows the code under test opens on this thread, in
    /// order: a step is the text of a button to press, or what to do in a window (Passo). A message
    /// box that the next step doesn't answer is answered OK (or No, Cancel). Keeps "title: text" of
    /// each message box answered and the title of each other window it acted in.
    /// </summary>
    sealed class Dialoghi : IDisposable
    {
        readonly Timer timer = new Timer { Interval = 100 };
        readonly Queue<object> passi;
        DateTime prossima;   // an action runs after the tick that chose it: the next waits for it
        DateTime ultima = DateTime.Now;
        static readonly TimeSpan Attesa = TimeSpan.FromSeconds(30);
        public readonly List<string> Visti = new List<string>();

        public Dialoghi(params object[] passi)
        {
            this.passi = new Queue<object>(passi);
            timer.Tick += Agisci;
            timer.Start();
        }

        public sealed class Passo
        {
            public string Titolo;
            public Func<Form, bool> Pronto = f => true;
            public Action<Form> Azione;
        }

        /// <summary>Something done in the window with that title.</summary>
        public static Passo In(string titolo, Action<Form> azione) => new Passo { Titolo = titolo, Azione = azione };

        /// <summary>
        /// The window closed by the user once its button with that text is enabled again (its run is
        /// over); the rows of its list of rules (description, controls run, findings) go to Griglia.
        /// </summary>
        public static Passo Chiudi(string titolo, string bottone, List<string> griglia = null) =>
            new Passo { Titolo = titolo, Pronto = f => Bottone(f, bottone) != null, Azione = f => { griglia?.AddRange(Righe(f)); f.Close(); } };

        static IEnumerable<string> Righe(Form form)
        {
            DataGridView elenco = Risposte.Controlli(form).OfType<DataGridView>().Single();
            return elenco.Rows.Cast<DataGridViewRow>().Select(r => string.Join(" | ", new[] { 1, 2, 4 }.Select(i => Convert.ToString(r.Cells[i].Value)))).ToList();
        }

        static readonly FieldInfo testoMessaggio = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        void Agisci(object sender, EventArgs e)
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (form == null || DateTime.Now < prossima) return;
            if (DateTime.Now - ultima > Attesa)
            {
                // nothing to do here for too long: the test fails instead of waiting for a click
                Visti.Add("BLOCCATO in " + form.Text + (passi.Count > 0 ? ", al passo " + passi.Peek() : ""));
                ultima = DateTime.Now;
                form.BeginInvoke((Action)form.Close);
                return;
            }
            bool messaggio = testoMessaggio.DeclaringType.IsInstanceOfType(form);
            object passo = passi.Count > 0 ? passi.Peek() : null;
            if (passo is Passo azione && form.Text == azione.Titolo)
            {
                if (!azione.Pronto(form)) return;
                passi.Dequeue();
                Visti.Add(form.Text);
                prossima = DateTime.Now.AddMilliseconds(300);
                ultima = DateTime.Now;
                form.BeginInvoke((Action)(() => azione.Azione(form)));
            }
            else if (passo is string testo && Premi(form, testo, messaggio))
                passi.Dequeue();
            else if (messaggio)
                new[] { "OK", "No", "Cancel" }.Any(b => Premi(form, b, true));
        }

        static Button Bottone(Form form, string testo) => Risposte.Controlli(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == testo && b.Enabled && b.Visible);

        bool Premi(Form form, string testo, bool messaggio)
        {
            Button bottone = Bottone(form, testo);
            if (bottone == null) return false;
            Visti.Add(messaggio ? form.Text + ": " + testoMessaggio.GetValue(form) : form.Text);
            prossima = DateTime.Now.AddMilliseconds(300);
            ultima = DateTime.Now;
            form.BeginInvoke((Action)bottone.PerformClick);   // after this tick: a timer doesn't tick again while its handler runs
            return true;
        }

        public void Dispose() => timer.Dispose();
    }
}
