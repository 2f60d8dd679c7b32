using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DBTopo.Tests.Editing
{
    /// <summary>
    /// The user at the modal windows the code under test opens on this thread: each one, in order, is
    /// handled by the next step given (which works its controls); the title of each is kept. One more
    /// than the steps, or one its step can't handle, is closed (its title kept, then the step's error).
    /// </summary>
    sealed class Dialoghi : IDisposable
    {
        readonly Timer timer = new Timer { Interval = 100 };
        readonly Queue<Action<Form>> passi;
        readonly HashSet<Form> gestite = new HashSet<Form>();
        public readonly List<string> Titoli = new List<string>();

        public Dialoghi(params Action<Form>[] passi)
        {
            this.passi = new Queue<Action<Form>>(passi);
            timer.Tick += Gestisci;
            timer.Start();
        }

        void Gestisci(object sender, EventArgs e)
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !gestite.Contains(f));
            if (form == null) return;
            gestite.Add(form);
            Titoli.Add(form.Text);
            try { if (passi.Count > 0) passi.Dequeue()(form); else form.Close(); }
            catch (Exception ex) { Titoli.Add(ex.Message); form.Close(); }
        }

        /// <summary>A step: press the button with this text.</summary>
        public static Action<Form> Premi(string testo) => f => Risposte.Controlli(f).OfType<Button>().First(b => b.Text.Replace("&", "") == testo).PerformClick();

        /// <summary>A step: tick every item of the window's lists, then press the button with this text.</summary>
        public static Action<Form> SpuntaTuttoEPremi(string testo) => f =>
        {
            foreach (CheckedListBox elenco in Risposte.Controlli(f).OfType<CheckedListBox>())
                for (int i = 0; i < elenco.Items.Count; i++) elenco.SetItemChecked(i, true);
            foreach (ListView elenco in Risposte.Controlli(f).OfType<ListView>())
                foreach (ListViewItem voce in elenco.Items) voce.Checked = true;
            Premi(testo)(f);
        };

        /// <summary>A step: work the window's controls (by their field names), then press the button with this text (if any).</summary>
        public static Action<Form> Imposta(string testo, Action<Func<string, Control>> imposta) => f =>
        {
            imposta(nome => (Control)PropostaInMappa.Campo(f, nome));
            if (testo != null) Premi(testo)(f);
        };

        public void Dispose() => timer.Dispose();
    }
}
