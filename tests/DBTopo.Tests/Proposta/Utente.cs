using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DBTopo.Tests.Proposta
{
    /// <summary>
    /// The user in front of the modal windows the add-in opens on this thread: each window, the
    /// topmost first, gets the next of the given steps (press a button, fill a form); a window no
    /// step is for is closed after a while and told in Inattese. Every window met is in Finestre
    /// as "title: text".
    /// </summary>
    sealed class Utente : IDisposable
    {
        public sealed class Passo
        {
            internal Func<Form, bool> Vale;
            internal Action<Form> Fai;
        }

        const BindingFlags Privato = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly Timer timer = new Timer { Interval = 50 };
        readonly List<Passo> passi;
        readonly HashSet<Form> visti = new HashSet<Form>();
        Form attesa;
        DateTime attesaDa;
        int tentativi;
        bool pendente;
        public readonly List<string> Finestre = new List<string>();
        public readonly List<string> Inattese = new List<string>();

        public Utente(params Passo[] passi)
        {
            this.passi = passi.ToList();
            timer.Tick += Agisci;
            timer.Start();
        }

        public bool Finito => passi.Count == 0;

        /// <summary>Presses the button with this text (a message box's "OK", "Yes", "No"...).</summary>
        public static Passo Premi(string testo) => new Passo { Vale = f => Bottone(f, testo) != null, Fai = f => Bottone(f, testo).PerformClick() };

        /// <summary>Does something on a window of this kind (fills it, presses its buttons).</summary>
        public static Passo In<T>(Action<T> azione) where T : Form => new Passo { Vale = f => f is T, Fai = f => azione((T)f) };

        /// <summary>A file chosen in the open file dialog (Mono's: its file name box and its Open button).</summary>
        public static Passo ScegliFile(string file) => new Passo
        {
            Vale = f => f.GetType().Name == "DialogForm" && f.GetType().GetField("owner", Privato)?.GetValue(f) is FileDialog,
            Fai = f =>
            {
                var dialogo = (FileDialog)f.GetType().GetField("owner", Privato).GetValue(f);
                Campo<ComboBox>(dialogo, "fileNameComboBox").Text = file;
                Campo<Button>(dialogo, "openSaveButton").PerformClick();
            }
        };

        /// <summary>The login window of the regional server: user, password, OK.</summary>
        public static Passo Login(string utente, string password) => In<LANRATEC.DBTopo.EditorArcGIS.Finestre.frmLogin>(f =>
        {
            Campo<TextBox>(f, "usernameTxt").Text = utente;
            Campo<TextBox>(f, "pwdTxt").Text = password;
            Campo<Button>(f, "okBtn").PerformClick();
        });

        public static T Campo<T>(object oggetto, string nome)
        {
            for (Type t = oggetto.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo campo = t.GetField(nome, Privato);
                if (campo != null) return (T)campo.GetValue(oggetto);
            }
            throw new MissingFieldException(oggetto.GetType().Name, nome);
        }

        public static Button Bottone(Control padre, string testo) => Risposte.Controlli(padre).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == testo);

        /// <summary>A message box's text (Mono keeps it in a field of its form), else the form's labels.</summary>
        static string Testo(Form f)
        {
            FieldInfo campo = f.GetType().GetField("msgbox_text", Privato);
            if (campo != null) return (string)campo.GetValue(f);
            return string.Join(" ", Risposte.Controlli(f).OfType<Label>().Select(l => l.Text));
        }

        void Agisci(object sender, EventArgs e)
        {
            if (pendente) return;
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && !x.IsDisposed);
            if (f == null) return;
            if (visti.Add(f)) Finestre.Add(f.Text + ": " + Testo(f));
            Passo passo = passi.FirstOrDefault();
            if (passo != null && passo.Vale(f))
            {
                // done after this tick: the action may open another window, which the next ticks answer
                passi.RemoveAt(0);
                attesa = null;
                pendente = true;
                f.BeginInvoke(new Action(() => { pendente = false; passo.Fai(f); }));
                return;
            }
            if (attesa != f) { attesa = f; attesaDa = DateTime.Now; tentativi = 0; return; }
            if ((DateTime.Now - attesaDa).TotalSeconds < 5) return;
            // a window no step is for: closed, and at last disposed if it refuses to close
            if (tentativi == 0) Inattese.Add(f.Text + ": " + Testo(f));
            attesaDa = DateTime.Now;
            if (++tentativi > 2) { f.Dispose(); return; }
            Button chiudi = new[] { "Cancel", "Annulla", "No", "OK", "Chiudi" }.Select(t => Bottone(f, t)).FirstOrDefault(b => b != null);
            if (chiudi != null) chiudi.PerformClick(); else f.Close();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
