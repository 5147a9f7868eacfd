/*
 * Drives a payment terminal over an IPort link. Run shows a waiting window and starts a worker
 * thread. The worker builds a framed request (STX, till number, amount in cents, currency code,
 * padding, ETX, check byte) and steps the _Communication state machine until the exchange ends.
 * Each step reads or writes single control bytes (ENQ, ACK, EOT, NAK) or a framed message, and
 * _Erreur handles retries counted in _Tentative. The outcome, a StatTpe code with a message, is
 * raised through EvReponceTPE, and the _Sortie flag shared by the worker, Erreur and Avorte is
 * checked before each port write so a stopped run goes quiet.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using LoadResources;
using Port;
using TemplateObjet;
using logger;

namespace ProtConcert
{
    public class CommunicationTpe : IDisposable
    {
        /// <summary>
        /// Handler signature for EvReponceTPE; the arguments carry the final StatTpe code and its
        /// text.
        /// </summary>
        public delegate void PEventTpe(object sender, EventArgsTPE e);

        /// <summary>
        /// Raised by OnEvReponceTPE with a run's outcome, on the owner form's UI thread when a form
        /// was given, otherwise on the calling thread.
        /// </summary>
        public event PEventTpe EvReponceTPE;

        /// <summary>
        /// Which side is active: TPV when a request starts, Attente once the request is sent, TPE
        /// while a terminal frame is being read.
        /// </summary>
        internal TypeCom _Typecom;
        /// <summary>
        /// Translated status text that goes with _Typecom.
        /// </summary>
        internal string _Action = "";
        /// <summary>
        /// Last frame received from the terminal, from STX through ETX; the EOT handling reads the
        /// status character at index 3 and the eight amount digits at indexes 4 to 11.
        /// </summary>
        private string _Buffer = "";
        private FormTpe _Fenetre;
        /// <summary>
        /// With 3, _Erreur retries on the first and second failures and reports an error on the
        /// third.
        /// </summary>
        private const int _MaxTentative = 3;
        private string _MessageTpe = "";
        private StatTpe _CodeTpe = StatTpe.Indefinie;
        /// <summary>
        /// Outgoing request frame with its check byte appended as the last character; kept so
        /// _Erreur can resend it.
        /// </summary>
        private char[] _TChar = null;
        /// <summary>
        /// Failures since the last good exchange; every ACK sent or received resets it to 0.
        /// </summary>
        private int _Tentative = 0;
        /// <summary>
        /// Check byte computed over the frame being received, compared with the byte that follows
        /// ETX.
        /// </summary>
        private byte _LCR = 0;
        /// <summary>
        /// Owner form; when set, events and the closing of the waiting window are posted to its UI
        /// thread with BeginInvoke.
        /// </summary>
        private Form _FromInvoke = null;
        private IPort _Port = null;
        private Thread _Thread = null;
        /// <summary>
        /// Stop flag set by Erreur, by a final result and by Avorte; each step returns as soon as
        /// it sees it.
        /// </summary>
        private bool _Sortie = false;
        private ULog _Log = null;
        private ProgressTraitment.LogSwitch _LogSwitch;
        /// <summary>
        /// Held by Run while it sets up, by the worker for its whole run, and by _EvReponceTPE
        /// while handlers run.
        /// </summary>
        private readonly object _Mutex = new object();


        /// <summary>
        /// Stores the port and owner form and builds a front-end context only to get a "TPE" log
        /// switch and its logger; the port is opened per run by the worker, not here.
        /// </summary>
        public CommunicationTpe(IPort IPort, Form FromInvoke)
        {
            _Port = IPort;
            _FromInvoke = FromInvoke;

            LienSGBDM.ContexteFrontEnd lContexte0 = new LienSGBDM.ContexteFrontEnd(new ProgressTraitment((LString)null, (ProgressTraitment)null, (ULog)null));

            _LogSwitch = lContexte0.UseLog("TPE", true, true, false, false, null);

            _Log = lContexte0.Logs;
		}

		/// <summary>
		/// Turns a serial-port error into a failed transaction through Erreur, which also stops the
		/// run.
		/// </summary>
		private void _SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Erreur(LoadPack.StringFormat("Erreur sur le TPE\n{0}", e.EventType));
        }

        /// <summary>
        /// Passes the value straight to the port; each step sets it before the reads that follow.
        /// </summary>
        private void Timeout(int value)
        {
            _Port.Timeout(value);
        }
        
        /// <summary>
        /// Counts a failure and, below the limit, retries the step named by Quefaire: 1 resends
        /// ENQ, 2 waits 700 ms then resends the whole request, 3 sends NAK (0x15) so the terminal
        /// repeats its frame. A value of -1 matches no case, so only the counter moves. The state
        /// is not changed, so the worker reruns the same step. Trace: _Tentative 0→1 and 1→2 retry,
        /// 2→3 fails the test and calls Erreur.
        /// </summary>
        private void _Erreur(int Quefaire)
        {
            _Tentative++;
            if (_Tentative < (_MaxTentative))
            {
                switch (Quefaire)
                {
                    case 1:
                        if (_Sortie) return;
                        _Port.Write(0x05);
                        Thread.Sleep(1);
                        break;

                    case 2:
                        Thread.Sleep(700);
                        if (_Sortie) return;
                        _Port.Write(_TChar);
                        break;

                    case 3:
                        Timeout(350);
                        if (_Sortie) return;
                        _Port.Write(0x15);
                        Thread.Sleep(1);
                        break;

                }
            }
            else
            {
                Erreur(LoadPack.Translate("Trop d'erreur sur la ligne"));
            }
        }

        /// <summary>
        /// Runs one step of the exchange; Quefaire is the state and is passed by reference so the
        /// worker loop sees it advance. -1 listens briefly for unsolicited terminal traffic, 0
        /// sends ENQ, 1 waits for ACK then sends the request, 2 waits for ACK then sends EOT, 3
        /// waits for the answer. An EOT from the terminal decodes the result and moves the state
        /// forward; a failed step keeps its state so the same step runs again.
        /// </summary>
        private void _Communication(ref int Quefaire)
        {
            byte Read = 0;
            try
            {
                switch (Quefaire)
                {
                    // Same frame handling as state 3, but with one short 50 read so an idle line
                    // quickly moves on to state 0.
                    case -1:

                        Read = 0;
                        int lInt0 = 0;
                        try
                        {
                            lInt0++;
                            Timeout(50);
                            if (_Sortie) return;
                            try
                            {
                                Read = _Port.ReadByte();
                            }
                            catch (Exception lEx0)
                            {
                                if (_Sortie) return;
                                throw lEx0;
                            }
                        }
                        catch (TimeoutException) { Quefaire++; return; }

                        // The terminal asks to talk; answering ACK lets it send its frame on the
                        // next pass.
                        if (Read == 0x05)//ENQ
                        {
                            Timeout(350);
                            _Tentative = 0;
                            if (_Sortie) return;
                            _Port.Write(0x06); //ACK              
                        }
                        else if (Read == 0x02) //réception TPE
                        {
                            // The buffer restarts with STX because the check byte skips index 0
                            // and the status and amount offsets count from it.
                            _Buffer = Convert.ToChar(0x02).ToString();
                            // A longer timeout lets the rest of the frame arrive before ReadTo's
                            // reads time out.
                            Timeout(2500);

                            _Typecom = TypeCom.TPE;
                            _Action = LoadPack.Translate("Réception du TPE");

                            _Buffer += ReadTo(0x03);
                            _Buffer += Convert.ToChar(0x03);

                            // Covers every character after STX, ETX included; the next byte on the
                            // line must equal it.
                            _LCR = CalculLRC(_Buffer);
                            byte lRead = 0;

                            try
                            {
                                lRead = _Port.ReadByte();
                            }
                            catch (Exception lEx0)
                            {
                                if (_Sortie) return;
                                throw lEx0;
                            }

                            if (lRead == _LCR)
                            {
                                _Tentative = 0;
                                if (_Sortie) return;
                                _Port.Write(0x06); //ACK
                            }
                            else
                            {
                                // With Quefaire at -1 this only counts the failure; no NAK is sent
                                // from this state.
                                _Erreur(Quefaire);
                                if (_Sortie) return;
                            }
                        }
                        else if (Read == 0x04)
                        {
                            // EOT ends the terminal's transmission; the result comes from the last
                            // frame stored in _Buffer.
                            Quefaire++;
                            
                            // The code is the character's numeric value; the switch below adds
                            // text only for '0' to '8', and any other character leaves _MessageTpe
                            // as it was.
                            _CodeTpe = (StatTpe)(Convert.ToInt32(_Buffer[3]));
                            char lErrorChar = _Buffer[3];
                            switch (lErrorChar)
                            {
                                case '0':
                                    // The eight digits are cents: "00001250" gives 1250 / 100 =
                                    // 12.50.
                                    _MessageTpe = LoadPack.StringFormat("Transaction acceptée : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                    break;

                                case '1':
                                    _MessageTpe = LoadPack.StringFormat("Transaction autorisée : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                    break;

                                case '2':
                                    _MessageTpe = LoadPack.StringFormat("Appel téléphonique : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                    break;

                                case '3':
                                    _MessageTpe = LoadPack.StringFormat("Transaction forcée : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                    break;

                                case '4':
                                    _MessageTpe = LoadPack.StringFormat("Transaction refusée : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                    break;

                                case '5':
                                    _MessageTpe = LoadPack.StringFormat("Carte interdite : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                    break;

                                case '6':
                                    _MessageTpe = LoadPack.StringFormat("Abandon de l''opération : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                    break;

                                case '7':
                                    _MessageTpe = LoadPack.StringFormat("Transaction non aboutie : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                    break;

                                case '8':
                                    _MessageTpe = LoadPack.StringFormat("Opération impossible : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                    break;
                            }
                            OnEvReponceTPE(_CodeTpe, _MessageTpe);
                            // Setting the flag after raising the result makes the worker loop
                            // return instead of continuing.
                            _Sortie = true;
                            if (_Sortie) return;
                        }
                        else
                        {
                            // Any other byte counts as a line error.
                            _Erreur(Quefaire);
                            if (_Sortie) return;
                        }
                        break;

                    //demande d'acces au tpe
                    case 0:
                        // Starts a new access request with a fresh retry count, then sends ENQ.
                        Timeout(350);
                        _Tentative = 0;
                        Quefaire++; //recpetion message
                        if (_Sortie) return;
                        _Port.Write(0x05);  //ENQ
                        break;

                    //reception de la confirmation de la demande d'acces au TPE
                    case 1:
                        {
                            if (_Sortie) return;
                            byte Recu = 0;
                            try
                            {
                                Recu = _Port.ReadByte();
                            }
                            catch (Exception lEx0)
                            {
                                if (_Sortie) return;
                                throw lEx0;
                            }

                            if (Recu == 0x06) //ACK
                            {
                                // A 105 ms pause after the ACK before the request frame goes out.
                                Thread.Sleep(105);

                                Timeout(350);
                                _Tentative = 0;
                                Quefaire++; //envoi de Transact message
                                if (_Sortie) return;
                                // Sends the full request frame built by the worker, its check byte
                                // included.
                                _Port.Write(_TChar);
                            }
                            else
                            {
                                _Erreur(Quefaire);
                                if (_Sortie) return;
                            }
                        }
                        break;

                    case 2:
                        {
                            if (_Sortie) return;
                            byte Recu = 0;
                            try
                            {
                                Recu = _Port.ReadByte();
                            }
                            catch (Exception lEx0)
                            {
                                if (_Sortie) return;
                                throw lEx0;
                            }

                            if (Recu == 0x06) //ACK
                            {
                                Thread.Sleep(105);

                                Timeout(350);
                                _Tentative = 0;
                                Quefaire++; //recpetion message
                                // The request is acknowledged; from here the code waits for the
                                // terminal, so the status switches to Attente.
                                _Typecom = TypeCom.Attente;
                                _Action = LoadPack.Translate("En Attente du TPE");
                                if (_Sortie) return;
                                // EOT hands the line back to the terminal.
                                _Port.Write(0x04);  //EOT
                            }
                            else
                            {
                                _Erreur(Quefaire);
                                if (_Sortie) return;
                            }
                        }
                        break;



                    //reception de la reponse du TPE
                    case 3:
                        {
                            Read = 0;
                            // Up to 1200 reads at a 250 timeout each, 1200 × 250 = 300000 timeout
                            // units, while the customer uses the terminal; the timeout on read
                            // 1200 is rethrown to the catch below.
                            for (int j = 1; ; j++)
                            {
                                try
                                {
                                    Timeout(250);
                                    if (_Sortie) return;
                                    try
                                    {
                                        Read = _Port.ReadByte();
                                    }
                                    catch (Exception lEx0)
                                    {
                                        if (_Sortie) return;
                                        throw lEx0;
                                    }

                                    break;
                                }
                                catch (TimeoutException) { if (j >= 1200) throw; }
                            }

                            if (Read == 0x05)
                            {
                                Timeout(350);
                                _Tentative = 0;
                                if (_Sortie) return;
                                // ACK to the terminal's ENQ so it sends its answer frame.
                                _Port.Write(0x06); //ACK
                            }
                            else if (Read == 0x02)  //si STX
                            {
                                _Buffer = Convert.ToChar(0x02).ToString(); Timeout(2500);

                                _Typecom = TypeCom.TPE;
                                _Action = LoadPack.Translate("Réception du TPE");

                                _Buffer += ReadTo(0x03);
                                _Buffer += Convert.ToChar(0x03);

                                _LCR = CalculLRC(_Buffer);
                                byte lRead = 0;
                                
                                try
                                {
                                    lRead = _Port.ReadByte();
                                }
                                catch (Exception lEx0)
                                {
                                    if (_Sortie) return;
                                    throw lEx0;
                                }
                                                                //recpetion suivit du code de control (LRC)

                                if (lRead == _LCR)
                                {
                                    _Tentative = 0;
                                    if (_Sortie) return;
                                    _Port.Write(0x06);
                                }
                                else
                                {
                                    // In this state _Erreur sends NAK so the terminal resends the
                                    // frame.
                                    _Erreur(Quefaire);
                                    if (_Sortie) return;
                                }
                            }
                            else if (Read == 0x04)//réception EOT
                            {
                                // State becomes 4, which also ends the worker's loop.
                                Quefaire++;
                                
                                _CodeTpe = (StatTpe)(Convert.ToInt32(_Buffer[3]));
                                char lErrorChar = _Buffer[3];

                                switch (lErrorChar)
                                {
                                    case '0':
                                        _MessageTpe = LoadPack.StringFormat("Transaction acceptée : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                        break;

                                    case '1':
                                        _MessageTpe = LoadPack.StringFormat("Transaction autorisée : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                        break;

                                    case '2':
                                        _MessageTpe = LoadPack.StringFormat("Appel téléphonique : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                        break;

                                    case '3':
                                        _MessageTpe = LoadPack.StringFormat("Transaction forcée : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                        break;

                                    case '4':
                                        _MessageTpe = LoadPack.StringFormat("Transaction refusée : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                        break;

                                    case '5':
                                        _MessageTpe = LoadPack.StringFormat("Carte interdite : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                        break;

                                    case '6':
                                        _MessageTpe = LoadPack.StringFormat("Abandon de l''opération : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                        break;

                                    case '7':
                                        _MessageTpe = LoadPack.StringFormat("Transaction non aboutie : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                        break;

                                    case '8':
                                        _MessageTpe = LoadPack.StringFormat("Opération impossible : {0:n}", Convert.ToDecimal(_Buffer.Substring(4, 8)) / 100);
                                        break;
                                }

                                OnEvReponceTPE(_CodeTpe, _MessageTpe);
                                
                                _Sortie = true;
                                if (_Sortie) return;
                            }
                            else
                            {
                                _Erreur(Quefaire);
                                if (_Sortie) return;
                            }
                        }
                        break;
                }
            }
            catch (InvalidOperationException lEx0)	{ if (!_Sortie) Erreur(LoadPack.StringFormat("Erreur sur le TPE\n{0}", lEx0.Message)); }
            catch (ThreadAbortException) { }
            catch (TimeoutException lEx0)	
            {
                // Timeouts from a step are counted here; below _MaxTentative + 1, 4, the method
                // returns with the state unchanged and the worker reruns the step.
                _Tentative++;
                if (_Tentative >= (_MaxTentative + 1))
                {
                    Erreur(LoadPack.StringFormat("Erreur sur le TPE\n{0}", lEx0.Message));
                }
            }
            catch (Exception lEx0)	
                {
                    Erreur(LoadPack.StringFormat("Erreur sur le TPE\n{0}",lEx0.Message));
                }
        }

        /// <summary>
        /// Stops any previous run, resets the result, shows the waiting window and starts the
        /// worker with Caisse, Montant, CodeMonnaies and the window, in the order the worker casts
        /// them. It returns at once; the result arrives through EvReponceTPE.
        /// </summary>
        public void Run(decimal Montant, int Caisse, int CodeMonnaies)
        {
            Avorte();
            lock (_Mutex)
            {

                try
                {
                    _MessageTpe = "";
                    _CodeTpe = StatTpe.Indefinie;
                    _Typecom = TypeCom.TPV;
                    _Action = LoadPack.StringFormat("Demande de paiement de : {0:n}", Montant);

                    _Log.Info(_Action);


                    // The window is shown before the worker starts and is closed on the UI thread
                    // when the worker ends.
                    _Fenetre = new FormTpe();
                    _Fenetre._CommunicationTpe = this;
                    _Fenetre.SauvePos = false; //on ne compatibilise pas la dimension Formulaire dynamique indeed sinon sortie de l'ecran
                    SendKeys.Flush();
                    _Fenetre.ShowOwned(_FromInvoke);

                    _Thread = new Thread(_ParameterizedThreadStart);
                    _Thread.Start(new object[] { Caisse, Montant, CodeMonnaies, _Fenetre });
                    return;
                }
                catch (Exception lEx0)
                {
                    // A failure before the worker starts is still reported as a failed
                    // transaction.
                    Erreur(LoadPack.StringFormat("Erreur sur le TPE\n{0}", lEx0.Message));
                }
            }
        }

        /// <summary>
        /// XORs every character after index 0, skipping STX, and keeps the low byte. Example: STX,
        /// 'A' (0x41), 'B' (0x42), ETX (0x03) gives 0x41 ^ 0x42 = 0x03, then 0x03 ^ 0x03 = 0x00. A
        /// string of length 0 or 1 gives 0.
        /// </summary>
        private byte CalculLRC(string Donnee)
        {
            int Result = 0;
            for (int i = 1; i < Donnee.Length; i++)
            {
                Result ^= Donnee[i];
            }
            return (byte)Result;
        }


        /// <summary>
        /// Reports any failure as Transaction_non_aboutie with the given text, then sets the stop
        /// flag so the worker ends.
        /// </summary>
        internal void Erreur(string msg)
        {
            _CodeTpe = StatTpe.Transaction_non_aboutie;
            _MessageTpe = msg;
            OnEvReponceTPE(_CodeTpe, _MessageTpe);
            _Sortie = true;
        }

        /// <summary>
        /// Stores and logs the result, at Info level for accepted or authorised codes and Warning
        /// otherwise, then delivers it. Without an owner form, handlers run on the calling thread;
        /// with one, the call is posted to the form's thread and the worker does not wait for it.
        /// </summary>
        internal void OnEvReponceTPE(StatTpe CodeTpe, string MessageTpe)
        {
            this._CodeTpe = CodeTpe;
            this._MessageTpe = MessageTpe;

            if (_CodeTpe == StatTpe.Transaction_acceptee || _CodeTpe == StatTpe.Transaction_autorisee)
            {
                _Log.Info(_CodeTpe.ToString());
                _Log.Info(MessageTpe);
            }
            else
            {
                _Log.Warning(_CodeTpe.ToString());
                _Log.Warning(MessageTpe);
            }
            if (this.EvReponceTPE != null)
            {
                if (_FromInvoke == null)
                {
                    this._EvReponceTPE(this, new EventArgsTPE(this._CodeTpe, this._MessageTpe));
                }
                else
                {
                    this._FromInvoke.BeginInvoke((Delegate)new PEventTpe(this._EvReponceTPE), new object[] { this, new EventArgsTPE(this._CodeTpe, this._MessageTpe) });
                }
            }
        }
        /// <summary>
        /// Takes _Mutex before calling handlers. On the worker thread, which already holds it, the
        /// lock is re-entered at once; on the UI thread it waits until the worker has released it,
        /// so posted handlers run after the run has finished.
        /// </summary>
        private void _EvReponceTPE(object sender, EventArgsTPE e)
        {
            lock (_Mutex)
            {
                if (this.EvReponceTPE != null)
                {
                    this.EvReponceTPE(sender, e);
                }
            }
        }
        /// <summary>
        /// Reads bytes until the given value and returns them without it, one char per byte with
        /// the same code. If a read fails while the run is stopping, it returns an empty string.
        /// </summary>
        private string ReadTo(int Char)
        {
            List<byte> Result = new List<byte>();
            byte c = 0;
            do
            {
                try
                {
                    c = _Port.ReadByte();
                }
                catch (Exception lEx0)
                {
                    if (_Sortie) return "";
                    throw lEx0;
                }

                if (c != Char)
                    Result.Add(c);
            }
            while (c != Char);
            string s = "";

            foreach (byte lByte in Result)
                s += Convert.ToChar(lByte);
            return s;
        }

        /// <summary>
        /// Runs one payment under _Mutex: opens the port, builds and sends the request through the
        /// state loop, and always closes the port. It then posts the closing of this run's window
        /// to the owner's UI thread.
        /// </summary>
        private void _ParameterizedThreadStart(object obj)
        {
            object[] Tab = (object[])obj;
            FormTpe lFenetre = (FormTpe)Tab[3];
            lock (_Mutex)
            {
                try
                {
                    // Cleared inside the lock, so a stop set before this run took the lock does
                    // not end it.
                    _Sortie = false;

                    int Caisse = (int)Tab[0];
                    decimal Montant = (decimal)Tab[1];
                    int EuroCode = (int)Tab[2];

                    _Port.Open();

                    try
                    {
                        if (_Sortie) return;
                        // Example: Caisse 107 and Montant 12.50 give "07", then "00001250", then
                        // "100", then the code, then ten spaces and ETX. The cast truncates, so
                        // 12.345 gives 1234.
                        string Donnee = "" + (char)0x02 + string.Format("{0:d2}{1:d8}100{2}", Caisse % 100, (int)(Montant * 100), EuroCode) + "          " + (char)0x03;
                        char[] NouveauTableau = Donnee.ToCharArray();
                        _TChar = new char[NouveauTableau.Length + 1];
                        NouveauTableau.CopyTo(_TChar, 0);
                        // The check byte is appended after ETX, so it is computed over the frame
                        // without itself.
                        _TChar[_TChar.Length - 1] = (char)CalculLRC(Donnee);

                        // Starts at -1 to listen first; the loop ends when the state reaches 4 or
                        // a step sets _Sortie.
                        for (int i = -1; i < 4; )
                        {
                            _Communication(ref i);
                            if (_Sortie == true) return;
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Close errors are ignored so the outer finally can still close the
                            // window.
                            _Port.Close();
                        }
                        catch
                        {
                        }
                    }

                }
                catch (TimeoutException)
                {
                }
                catch (InvalidOperationException)
                {
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception lEx0)
                {
                    // Exceptions other than timeout, invalid operation and thread abort become a
                    // failed-transaction event; those three end the run without one from here.
                    Erreur(lEx0.Message);
                }
                finally
                {
                    // Uses the window captured for this run, not _Fenetre, so a later Run's window
                    // is left open.
                    if (_FromInvoke != null)
                        _FromInvoke.BeginInvoke((Delegate)new ThreadStart(delegate { CloseFenetre(lFenetre); }));
                }
            }
        }


        /// <summary>
        /// When the worker is running, sleeping or suspended, sets the stop flag, drops the thread
        /// reference and closes the port so a blocked read fails and the worker returns. It does
        /// not wait for the thread to end.
        /// </summary>
        public void Avorte()
        {
            if (_Thread != null)
            {
                if ((_Thread.ThreadState == ThreadState.Running) || (_Thread.ThreadState == ThreadState.Suspended) || (_Thread.ThreadState == ThreadState.WaitSleepJoin) || (_Thread.ThreadState == ThreadState.SuspendRequested))
                {
                    this._Sortie = true;
                    this._Thread = null;
                    try
                    {
                        _Port.Close();
                    }
                    catch
                    {
                    }
                }
            }
        }


        public bool IsOpen()
        {
            return _Port.IsOpen;
        }
        /// <summary>
        /// Closes the window of the most recent Run if it still exists.
        /// </summary>
        public void CloseFrom()
        {
            if ((_Fenetre != null) && (!_Fenetre.IsDisposed))
            {
                _Fenetre.Close();
            }
        }

        private void CloseFenetre(FormTpe Fenetre)
        {
            if ((Fenetre != null) && (!Fenetre.IsDisposed))
            {
                Fenetre.Close();
            }
        }

        /// <summary>
        /// Releases only the log switch; stopping a run is Avorte's job.
        /// </summary>
        public void Dispose()
        {
            if (_LogSwitch != null)
            {
                _LogSwitch.Dispose();
            }
        }
    }

    /// <summary>
    /// Carries a run's outcome to EvReponceTPE handlers.
    /// </summary>
    public class EventArgsTPE : System.EventArgs
    {

        public string MessageTpe = "";
        public StatTpe CodeTpe = StatTpe.Indefinie;

        public EventArgsTPE(StatTpe CodeTpe, string MessageTpe)
        {
            this.CodeTpe = CodeTpe;
            this.MessageTpe = MessageTpe;
        }
    }
}
