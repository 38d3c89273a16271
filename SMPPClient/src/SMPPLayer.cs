/*
 * Keeps mailings (SMS rows) and their recipients (sms_recipients rows) in the local database and
 * sends them to an SMSC over an SMPP session. Forms load a mailing as XML with loadSMS and store
 * it with SaveSMS, which can set recipients Active. A one-second timer runs ProcessQueue, which
 * binds when needed and submits each due Active recipient part by part, logging every part in
 * History. Responses and delivery receipts arrive on the session's threads and are matched back to
 * those History rows, moving a recipient through SubmitMode, Sended or Error, and Delivered. All
 * queries share CommonData.cmdLocal, and the work lock keeps queue runs and session handlers from
 * overlapping.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using FENDANIX.SMS;
using SMPPClient.Forms.Dialogs;

namespace SMPPClient
{
    public delegate void onSubmitRespEventHadler(int smsID, int rcptID, SMSStatus respStatus, SubmitSmResp resp);
    public delegate void SMSStatusChangedHandler(int smsID, SMSStatus status);

    /// <summary>
    /// Stands between the forms and the database (mailings, recipients, contacts) and the SMSC.
    /// </summary>
    public class SMPPLayer
    {
        /// <summary>
        /// Raised with a recipient's new state; resp carries the submit_sm_resp when one caused the
        /// change and is null otherwise.
        /// </summary>
        public event onSubmitRespEventHadler evSubmitResp;
        /// <summary>
        /// Raised only when getSMStatus gives a different result after a change than before it.
        /// </summary>
        public event SMSStatusChangedHandler evSMSStatusChanged;

        /// <summary>
        /// The codings the coding combo offers, in its order; the mailing stores the 1-based index.
        /// </summary>
        private static readonly DataCodings[] codings = { DataCodings.Default, DataCodings.Latin1, DataCodings.Octets8bit, DataCodings.UCS2, DataCodings.UCS2Class0 };
        /// <summary>
        /// Same order as codings, so stored Coding 4 names UCS2, the coding loadSMS gives a new
        /// mailing.
        /// </summary>
        private static readonly string[] codingNames = { "GSM 7 бит (латиница)", "Latin-1", "Windows-1251", "UCS2 (Unicode)", "UCS2 Flash" };
        /// <summary>
        /// Listed from high to low; QueuedRecipients sends mailings with a lower stored Priority
        /// first.
        /// </summary>
        private static readonly string[] priorityNames = { "Высокий", "Обычный", "Низкий" };

        /// <summary>
        /// How far a recipient state counts in the mailing's own state: the first one any
        /// recipient has is the mailing's.
        /// </summary>
        private static readonly SMSStatus[] statusOrder = { SMSStatus.SubmitMode, SMSStatus.Active, SMSStatus.Pause, SMSStatus.Error,
            SMSStatus.Sended, SMSStatus.Delivered, SMSStatus.Canceled, SMSStatus.Idle, SMSStatus.New };

        /// <summary>
        /// The items are replaced rather than added to, and any type other than cmbPriority gets
        /// the coding names.
        /// </summary>
        public void LoadCombo(ComboType type, ComboBox cmb)
        {
            cmb.Items.Clear();
            cmb.Items.AddRange(type == ComboType.cmbPriority ? priorityNames : codingNames);
        }

        /// <summary>
        /// The coding behind the combo's 1-based index, as the mailing stores it.
        /// </summary>
        public DataCodings ToDataCoding(int index)
        {
            // A stored Coding of 1 gives Default (GSM 7-bit); 0 or anything above 5 throws
            // IndexOutOfRangeException.
            return codings[index - 1];
        }

        /// <summary>
        /// The adapter wraps the shared command itself, so its text and parameters are whatever the
        /// last query left; set them before filling.
        /// </summary>
        public OleDbDataAdapter getDataAdapter()
        {
            return new OleDbDataAdapter(CommonData.cmdLocal);
        }

        /// <summary>
        /// Characters (octets for 8-bit codings) in one SMS, and in each part of a concatenated
        /// one, whose user data header takes 6 octets.
        /// </summary>
        internal static void PartSizes(DataCodings coding, out int single, out int part)
        {
            // UCS2 counts two-octet characters: 140 octets hold 70, and 134 octets after the
            // header hold 67. GSM 7-bit packs 160 septets, and 153 after the header.
            if (coding == DataCodings.UCS2 || coding == DataCodings.UCS2Class0)
            { single = 70; part = 67; }
            else if (coding == DataCodings.Default)
            { single = 160; part = 153; }
            else
            { single = 140; part = 134; }
        }

        public int getSMSPartsCount(string text, DataCodings coding)
        {
            int single, part;
            PartSizes(coding, out single, out part);
            if (string.IsNullOrEmpty(text))
                return 0;
            // Ceiling division: a 200-character GSM text gives (200 + 152) / 153 = 2 parts, while
            // 160 characters still fit one.
            return text.Length <= single ? 1 : (text.Length + part - 1) / part;
        }

        /// <summary>
        /// A text holding {key} fields is a template: each field takes the value of the recipient's
        /// address-book entry (id, client, number, ton, npi and the plug-in's fields). Cyrillic is
        /// then transliterated when asked.
        /// </summary>
        public string ParseIfTemplate(string text, string number, bool translit)
        {
            // Only a text containing a brace is looked up, so plain texts skip the database.
            if (text.Contains("{"))
            {
                OleDbCommand cmd = CommonData.cmdLocal;
                cmd.Parameters.Clear();
                // Only entries of Type 2 are matched. With no match ExecuteScalar returns null and
                // LoadContact gets -1, which yields the defaults.
                cmd.CommandText = "Select ID from AddressBook where [Number]=? and Type=2";
                cmd.Parameters.AddWithValue("@number", number);
                object id = cmd.ExecuteScalar();
                Dictionary<string, object> data = LoadContact(id == null ? -1 : (int)id, cmd);
                // The recipient's own number replaces the entry's, so {number} is filled even for
                // a number not in the address book.
                data["number"] = number;
                text = Regex.Replace(text, @"\{(\w+)\}", m =>
                {
                    object value;
                    // Keys are looked up lower-cased, as LoadContact stores them, so {Client} and
                    // {client} both work. An unknown key is left in the text as written, braces
                    // included.
                    if (!data.TryGetValue(m.Groups[1].Value.ToLower(), out value))
                        return m.Value;
                    // Dates use the current culture's short date format; DBNull prints as an empty
                    // string through Convert.ToString.
                    return value is DateTime ? ((DateTime)value).ToShortDateString() : Convert.ToString(value);
                });
            }
            // Transliteration runs after substitution, so field values are transliterated too.
            return translit ? Translit(text) : text;
        }

        private const string cyrillic = "абвгдеёжзийклмнопрстуфхцчшщъыьэюя";
        /// <summary>
        /// One entry per letter of cyrillic, by position; ъ maps to an empty string and is dropped.
        /// </summary>
        private static readonly string[] latin = { "a", "b", "v", "g", "d", "e", "e", "zh", "z", "i", "y", "k", "l", "m", "n", "o", "p",
            "r", "s", "t", "u", "f", "kh", "ts", "ch", "sh", "shch", "", "y", "'", "e", "yu", "ya" };

        internal static string Translit(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // The lookup uses lower case, so upper-case letters find the same entry.
                int i = cyrillic.IndexOf(char.ToLower(c));
                // Non-Cyrillic characters pass unchanged. For an upper-case letter only the first
                // Latin letter is raised, so Щ becomes Shch and Ж becomes Zh.
                if (i < 0)
                    sb.Append(c);
                else if (char.IsUpper(c) && latin[i].Length > 0)
                    sb.Append(char.ToUpper(latin[i][0]) + latin[i].Substring(1));
                else
                    sb.Append(latin[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The mailing as SMSDocument reads it; ID 0 gives a new one with the form's defaults.
        /// </summary>
        public XmlDocument loadSMS(int smsID)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("SMS");
            doc.AppendChild(root);
            XmlElement recipients = doc.CreateElement("Recipients");
            root.AppendChild(recipients);
            // Defaults for a new mailing. For a stored one, each value is replaced from the SMS
            // column of the same name, so every key must be a column or dr[key] throws. The 2000
            // dates carry only the day window's times.
            Dictionary<string, string> fields = new Dictionary<string, string>
            {
                { "ID", "0" }, { "Name", "" }, { "Text", "" }, { "Alias", "" }, { "Coding", "4" }, { "Priority", "2" },
                { "isRestricted", "false" }, { "isSheduled", "false" }, { "StartFrom", DateTime.Now.ToString("dd.MM.yyyy HH:mm") },
                { "DayBoundFrom", "01.01.2000 09:00" }, { "DayBoundTo", "01.01.2000 21:00" }, { "UseTranslit", "false" }
            };
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            if (smsID != 0)
            {
                cmd.CommandText = "Select * from SMS where ID=?";
                cmd.Parameters.AddWithValue("@id", smsID);
                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    if (dr.Read())
                        foreach (string key in new List<string>(fields.Keys))
                        {
                            object value = dr[key];
                            // Booleans become lower-case "true" or "false", the exact text SaveSMS
                            // compares against.
                            fields[key] = value is bool ? ((bool)value ? "true" : "false")
                                : value is DateTime ? ((DateTime)value).ToString("dd.MM.yyyy HH:mm")
                                : Convert.ToString(value);
                        }
                    dr.Close();
                }
                // The @id parameter from the first query is still in place and serves this one
                // too.
                cmd.CommandText = "Select * from sms_recipients where SMS_ID=? order by ID";
                using (OleDbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        XmlElement item = doc.CreateElement("Item");
                        foreach (string key in new[] { "ID", "Recipient", "DestNPI", "DestTON", "LastSent", "LastResponse", "State" })
                        {
                            object value = dr[key];
                            // Recipient times keep their seconds, unlike the mailing's own dates.
                            item.SetAttribute(key, value is DateTime ? ((DateTime)value).ToString("dd.MM.yyyy HH:mm:ss") : Convert.ToString(value));
                        }
                        recipients.AppendChild(item);
                    }
                    dr.Close();
                }
            }
            // Attributes are written after the reads. An ID with no SMS row therefore yields the
            // defaults with ID "0", and a later SaveSMS inserts it as a new mailing.
            foreach (KeyValuePair<string, string> f in fields)
                root.SetAttribute(f.Key, f.Value);
            return doc;
        }

        /// <summary>
        /// Stores the mailing and its recipients and returns the mailing's ID. A new recipient
        /// gets its row, and each recipient still New takes the given state; evSMSStatusChanged
        /// tells when the mailing's state changes (a new mailing's always does).
        /// </summary>
        public int SaveSMS(XmlDocument doc, SMSStatus state)
        {
            XmlElement root = doc.DocumentElement;
            int smsID = int.Parse(root.GetAttribute("ID"));
            // Read before anything is written so the event fires only on a real change. For ID 0
            // there are no recipient rows yet, so this gives New.
            SMSStatus before = getSMStatus(smsID);
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            // OLE DB parameters are positional, so they are added below in the statement's column
            // order, with the ID for the Update last.
            cmd.CommandText = smsID == 0
                ? "Insert into SMS (Name, Text, Alias, Coding, Priority, isRestricted, isSheduled, StartFrom, DayBoundFrom, DayBoundTo, UseTranslit) values (?,?,?,?,?,?,?,?,?,?,?)"
                : "Update SMS set Name=?, Text=?, Alias=?, Coding=?, Priority=?, isRestricted=?, isSheduled=?, StartFrom=?, DayBoundFrom=?, DayBoundTo=?, UseTranslit=? where ID=?";
            foreach (string key in new[] { "Name", "Text", "Alias" })
                cmd.Parameters.AddWithValue("@" + key, root.GetAttribute(key));
            foreach (string key in new[] { "Coding", "Priority" })
                cmd.Parameters.AddWithValue("@" + key, byte.Parse(root.GetAttribute(key)));
            foreach (string key in new[] { "isRestricted", "isSheduled" })
                cmd.Parameters.AddWithValue("@" + key, root.GetAttribute(key) == "true");
            foreach (string key in new[] { "StartFrom", "DayBoundFrom", "DayBoundTo" })
                cmd.Parameters.AddWithValue("@" + key, DateTime.Parse(root.GetAttribute(key)));
            cmd.Parameters.AddWithValue("@UseTranslit", root.GetAttribute("UseTranslit") == "true");
            if (smsID != 0)
                cmd.Parameters.AddWithValue("@ID", smsID);
            cmd.ExecuteNonQuery();
            if (smsID == 0)
            {
                cmd.Parameters.Clear();
                // @@Identity gives the last identity value this connection generated, that of the
                // row just inserted.
                cmd.CommandText = "SELECT @@Identity";
                smsID = (int)cmd.ExecuteScalar();
                // The new ID is written back, so saving the same document again updates the row
                // instead of inserting another.
                root.SetAttribute("ID", smsID.ToString());
            }

            foreach (XmlElement item in root.SelectNodes("Recipients/Item"))
            {
                int rcptID = int.Parse(item.GetAttribute("ID"));
                // Stored recipients whose State is not "0" are left alone, so a save does not
                // reset one that is sending or finished. New items (ID 0) and stored items at "0"
                // are written.
                if (rcptID != 0 && item.GetAttribute("State") != "0")
                    continue;
                cmd.Parameters.Clear();
                cmd.CommandText = rcptID == 0
                    ? "Insert into sms_recipients (Recipient, DestTON, DestNPI, State, SMS_ID) values (?,?,?,?,?)"
                    : "Update sms_recipients set Recipient=?, DestTON=?, DestNPI=?, State=? where SMS_ID=? and ID=?";
                cmd.Parameters.AddWithValue("@Recipient", item.GetAttribute("Recipient"));
                cmd.Parameters.AddWithValue("@DestTON", byte.Parse(item.GetAttribute("DestTON")));
                cmd.Parameters.AddWithValue("@DestNPI", byte.Parse(item.GetAttribute("DestNPI")));
                // Every written recipient takes the same state, the one the caller passed, for
                // example Active to queue them.
                cmd.Parameters.AddWithValue("@State", (int)state);
                cmd.Parameters.AddWithValue("@SMS_ID", smsID);
                if (rcptID != 0)
                    cmd.Parameters.AddWithValue("@ID", rcptID);
                cmd.ExecuteNonQuery();
                if (rcptID == 0)
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = "SELECT @@Identity";
                    item.SetAttribute("ID", ((int)cmd.ExecuteScalar()).ToString());
                }
                // The document is updated too, so a repeated save skips these items unless the
                // given state is 0.
                item.SetAttribute("State", ((int)state).ToString());
            }
            SMSStatus after = getSMStatus(smsID);
            if (after != before && evSMSStatusChanged != null)
                evSMSStatusChanged(smsID, after);
            return smsID;
        }

        /// <summary>
        /// The mailing's own state, from the states its recipients are in.
        /// </summary>
        public SMSStatus getSMStatus(int smsID)
        {
            List<SMSStatus> present = new List<SMSStatus>();
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            // Only the distinct states matter, not how many recipients hold each.
            cmd.CommandText = "Select distinct State from sms_recipients where SMS_ID=?";
            cmd.Parameters.AddWithValue("@id", smsID);
            using (OleDbDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                    present.Add((SMSStatus)dr["State"]);
                dr.Close();
            }
            // The first state in statusOrder that any recipient holds wins. Recipients in Sended
            // and Error give Error, and recipients in Delivered and Canceled give Delivered.
            foreach (SMSStatus status in statusOrder)
                if (present.Contains(status))
                    return status;
            // Reached when the mailing has no recipients or only states outside statusOrder.
            return SMSStatus.New;
        }

        /// <summary>
        /// Sets one recipient's state by hand; evSubmitResp shows it on the open mailing's row, as
        /// the sending engine's states are, and evSMSStatusChanged tells when the mailing's state
        /// changes.
        /// </summary>
        public void setRcptStatus(int smsID, int rcptID, SMSStatus status)
        {
            // Passes no time column, so LastSent and LastResponse keep their values.
            setRcptStatus(smsID, rcptID, status, null);
            if (evSubmitResp != null)
                evSubmitResp(smsID, rcptID, status, null);
        }

        /// <summary>
        /// Sets the state and, where a column is named (LastSent, LastResponse), stamps it now.
        /// </summary>
        private void setRcptStatus(int smsID, int rcptID, SMSStatus status, string timeColumn)
        {
            SMSStatus before = getSMStatus(smsID);
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            // The row is chosen by rcptID alone, and smsID serves only to derive the mailing's
            // state. The column name becomes part of the SQL text; callers in this class pass
            // LastSent, LastResponse or null.
            cmd.CommandText = "Update sms_recipients set State=?" + (timeColumn == null ? "" : ", " + timeColumn + "=?") + " where ID=?";
            cmd.Parameters.AddWithValue("@State", (int)status);
            if (timeColumn != null)
                cmd.Parameters.AddWithValue("@" + timeColumn, DateTime.Now);
            cmd.Parameters.AddWithValue("@ID", rcptID);
            cmd.ExecuteNonQuery();
            SMSStatus after = getSMStatus(smsID);
            if (after != before && evSMSStatusChanged != null)
                evSMSStatusChanged(smsID, after);
        }

        /// <summary>
        /// Removes a recipient from its mailing, with its History.
        /// </summary>
        public void deleteRecipientFromSms(int rcptID)
        {
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            // The one @ID parameter serves both statements. History rows are deleted first so none
            // is left referring to a removed recipient.
            cmd.Parameters.AddWithValue("@ID", rcptID);
            cmd.CommandText = "Delete from History where Rcpt_ID=?";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "Delete from sms_recipients where ID=?";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Stores a stored recipient's edited number, TON and NPI (objectData's id is its ID).
        /// </summary>
        public void editRecipientInSms(Dictionary<string, object> objectData)
        {
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            cmd.CommandText = "Update sms_recipients set Recipient=?, DestTON=?, DestNPI=? where ID=?";
            // The casts need the exact boxed types: number a string, ton and npi bytes, id an int.
            // A boxed int in ton throws InvalidCastException.
            cmd.Parameters.AddWithValue("@number", (string)objectData["number"]);
            cmd.Parameters.AddWithValue("@ton", (byte)objectData["ton"]);
            cmd.Parameters.AddWithValue("@npi", (byte)objectData["npi"]);
            cmd.Parameters.AddWithValue("@id", (int)objectData["id"]);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// An address-book entry's data (id -1: a new contact's defaults). With a plug-in its
        /// fields come through the command that CommonData.tuneUpCmdText prepares.
        /// </summary>
        public Dictionary<string, object> LoadContact(int ID, OleDbCommand cmd)
        {
            Dictionary<string, object> objectData = new Dictionary<string, object>();
            // Defaults are filled first, so keys the query does not return keep them.
            CommonData.setDefValues(objectData);
            if (ID != -1)
            {
                // The clone gets its own text and parameters, so the tuning below does not alter
                // the caller's command.
                OleDbCommand cmdLocal = cmd.Clone();
                cmdLocal.Parameters.Clear();
                // {fields} and {joins} are placeholders in the text, left for tuneUpCmdText; @ID
                // is declared before tuning and given its value after.
                cmdLocal.CommandText = "Select AddressBook.ID as id, AddressBook.Name as client, AddressBook.Number as number, AddressBook.TON as ton, AddressBook.NPI as npi {fields} from AddressBook {joins} where AddressBook.ID=@ID";
                cmdLocal.Parameters.Add("@ID", OleDbType.Integer);
                CommonData.tuneUpCmdText(cmdLocal);
                cmdLocal.Parameters["@ID"].Value = ID;
                using (OleDbDataReader dr = cmdLocal.ExecuteReader())
                {
                    if (dr.Read())
                        for (int i = 0; i < dr.FieldCount; i++)
                            objectData[dr.GetName(i).ToLower()] = dr[dr.GetName(i)];
                    dr.Close();
                }
            }
            if (CommonData.PropertiesProvider != null)
                CommonData.PropertiesProvider.CheckNullValues(objectData);
            return objectData;
        }

        /// <summary>
        /// Stores an edited contact; a number another entry has is refused.
        /// </summary>
        public void SaveContact(Dictionary<string, object> objectData, OleDbCommand cmd)
        {
            // The check excludes the entry's own id and throws before any write, so a refused save
            // changes nothing.
            if (CommonData.NumberExistInAddrBook((string)objectData["number"], (int)objectData["id"]))
                throw new Exception("Такой номер уже существует в адресной книге");
            OleDbCommand cmdLocal = cmd.Clone();
            cmdLocal.Parameters.Clear();
            // Positional parameters, in the order of the SET list and then the ID.
            cmdLocal.CommandText = "Update AddressBook set [Name]=?, [Number]=?, TON=?, NPI=? where ID=?";
            cmdLocal.Parameters.AddWithValue("@client", (string)objectData["client"]);
            cmdLocal.Parameters.AddWithValue("@number", (string)objectData["number"]);
            cmdLocal.Parameters.AddWithValue("@ton", (byte)objectData["ton"]);
            cmdLocal.Parameters.AddWithValue("@npi", (byte)objectData["npi"]);
            cmdLocal.Parameters.AddWithValue("@id", (int)objectData["id"]);
            cmdLocal.ExecuteNonQuery();
            // The plug-in stores its own fields after the base row.
            if (CommonData.PropertiesProvider != null)
                CommonData.PropertiesProvider.Save(objectData);
        }

        /// <summary>
        /// Opens the contact editor on the number; true when the new contact was stored.
        /// </summary>
        public bool CreateAddrBookItem(string Number)
        {
            // ID -1 gives a new contact's defaults, and the number is then filled in.
            Dictionary<string, object> objectData = LoadContact(-1, CommonData.cmdLocal);
            objectData["number"] = Number;
            frmContactEdit frmEdit = new frmContactEdit(objectData, this);
            // Cancelling, or leaving the client name empty, stores nothing.
            if (frmEdit.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty((string)frmEdit.objectData["client"]))
                return false;
            // A result below 1 is reported as a duplicate number.
            if (CommonData.addAddrBookItem(frmEdit.objectData) < 1)
            {
                MessageBox.Show("Такой номер уже существует в адресной книге", "Добавление контакта", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            if (CommonData.PropertiesProvider != null)
                CommonData.PropertiesProvider.Save(frmEdit.objectData);
            return true;
        }

        #region Sending

        /// <summary>
        /// The /Config/SMPP node; Connect reads the host, port and bind fields from its attributes.
        /// </summary>
        private XmlNode settings;
        /// <summary>
        /// Replaced by every Connect; OnDisconnected ignores events from a session that has been
        /// replaced.
        /// </summary>
        private SmppClient client;
        private System.Threading.Timer queueTimer;
        /// <summary>
        /// Held by ProcessQueue, Stop and both session handlers, so sending, response handling and
        /// receipt handling never overlap.
        /// </summary>
        private readonly object work = new object();
        /// <summary>
        /// Set by Connect and cleared by OnDisconnected and Stop.
        /// </summary>
        private bool connected;
        /// <summary>
        /// After one attempt, ProcessQueue tries again only when something is queued. Start clears
        /// this flag so the first tick after it always tries.
        /// </summary>
        private bool connectTried;
        /// <summary>
        /// A failed connection is logged once, until a connection succeeds again.
        /// </summary>
        private bool connectFailLogged;

        /// <summary>
        /// Connects to the SMSC that the settings name (/Config/SMPP) and sends the queue from then
        /// on; after a dropped connection it binds again when it has work.
        /// </summary>
        public void Start(XmlDocument config)
        {
            // Settings are read again on each call; the next Connect uses the new ones.
            settings = config.SelectSingleNode("/Config/SMPP");
            connectTried = false;
            // A second Start keeps the running timer. The due time is 0, so the first tick comes
            // at once, then one every 1000 ms.
            if (queueTimer == null)
                queueTimer = new System.Threading.Timer(delegate { ProcessQueue(); }, null, 0, 1000);
        }

        public void Stop()
        {
            // The timer is disposed first so no new ticks are scheduled; the lock then waits for a
            // queue run or handler holding it.
            if (queueTimer != null)
                queueTimer.Dispose();
            queueTimer = null;
            lock (work)
            {
                // Unbind is sent only while bound. connected is cleared either way, so a later
                // Start binds again.
                if (client != null && connected)
                    client.Unbind(2000);
                connected = false;
            }
        }

        /// <summary>
        /// One recipient row joined with its mailing's fields, as Submit needs them.
        /// </summary>
        internal class QueueItem
        {
            public int ID, SmsID;
            public string Number, Text, Alias;
            public byte Ton, Npi, Coding;
            public bool UseTranslit;
        }

        /// <summary>
        /// The Active recipients, higher priority first, whose mailing's schedule and time window
        /// let them go now.
        /// </summary>
        internal List<QueueItem> QueuedRecipients()
        {
            List<QueueItem> items = new List<QueueItem>();
            DateTime now = DateTime.Now;
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            cmd.CommandText = "Select sms_recipients.ID, SMS_ID, Recipient, DestTON, DestNPI, Text, Alias, Coding, UseTranslit, isSheduled, StartFrom, isRestricted, DayBoundFrom, DayBoundTo " +
                "from sms_recipients inner join SMS on SMS.ID=sms_recipients.SMS_ID where State=? order by Priority, sms_recipients.ID";
            cmd.Parameters.AddWithValue("@State", (int)SMSStatus.Active);
            using (OleDbDataReader dr = cmd.ExecuteReader())
            {
                while (dr.Read())
                {
                    // A scheduled mailing waits until StartFrom.
                    if ((bool)dr["isSheduled"] && (DateTime)dr["StartFrom"] > now)
                        continue;
                    // Only the time of day counts; the date part (01.01.2000 by default) is
                    // ignored.
                    TimeSpan from = ((DateTime)dr["DayBoundFrom"]).TimeOfDay, to = ((DateTime)dr["DayBoundTo"]).TimeOfDay;
                    // When the end is before the start, the window crosses midnight. From 21:00 to
                    // 09:00 lets 23:30 and 08:00 through but not 12:00; both bounds are inclusive.
                    bool inWindow = from <= to ? (now.TimeOfDay >= from && now.TimeOfDay <= to) : (now.TimeOfDay >= from || now.TimeOfDay <= to);
                    if ((bool)dr["isRestricted"] && !inWindow)
                        continue;
                    items.Add(new QueueItem
                    {
                        ID = (int)dr["ID"], SmsID = (int)dr["SMS_ID"], Number = (string)dr["Recipient"], Ton = (byte)dr["DestTON"], Npi = (byte)dr["DestNPI"],
                        Text = (string)dr["Text"], Alias = (string)dr["Alias"], Coding = (byte)dr["Coding"], UseTranslit = (bool)dr["UseTranslit"]
                    });
                }
                dr.Close();
            }
            return items;
        }

        private void ProcessQueue()
        {
            // TryEnter lets a tick that finds the lock held, by a long send or a handler, return
            // at once instead of waiting, so ticks do not pile up.
            if (!Monitor.TryEnter(work))
                return;
            try
            {
                List<QueueItem> items = QueuedRecipients();
                if (!connected)
                {
                    // While unbound, the first tick after Start tries even with an empty queue.
                    // Later ticks retry only when something is queued, so an idle client does not
                    // dial the SMSC every second.
                    if (connectTried && items.Count == 0)
                        return;
                    connectTried = true;
                    Connect();
                    if (!connected)
                        return;
                }
                // Items are submitted one after another on the timer thread while holding the
                // lock; responses that arrive meanwhile wait for it.
                foreach (QueueItem item in items)
                    Submit(item);
            }
            catch (Exception e)
            {
                // Any failure, including a missing settings attribute in Connect, is logged here,
                // and the lock is released in finally.
                CommonData.log.Write("SMPPLayer: " + e.Message);
            }
            finally
            {
                Monitor.Exit(work);
            }
        }

        private void Connect()
        {
            string host = settings.Attributes["Host"].Value;
            int port = int.Parse(settings.Attributes["Port"].Value);
            // A fresh session on each attempt; handlers see it through their sender argument.
            client = new SmppClient();
            // Submit responses and receipts go through Safe so an exception in them is logged
            // rather than thrown on the session's thread.
            client.OnSubmitSmResp += (c, p) => Safe(() => OnSubmitSmResp(c, p));
            client.OnDeliverSm += (c, p) => Safe(() => OnDeliverSm(c, p));
            client.OnEnquireLink += (c, p) => LogPdu(p, "enquire_link");
            client.OnEnquireLinkResp += (c, p) => LogPdu(p, "enquire_link_resp");
            client.OnGenericNack += (c, p) => LogPdu(p, "generic_nack " + p.Status);
            client.OnUnbind += (c, p) => LogPdu(p, "unbind");
            client.OnDisconnected += OnDisconnected;
            pduBind bind = new pduBind
            {
                SystemId = settings.Attributes["SystemId"].Value,
                Password = settings.Attributes["Password"].Value,
                SystemType = settings.Attributes["SystemType"].Value,
                AddrTon = byte.Parse(settings.Attributes["AddrTon"].Value),
                AddrNpi = byte.Parse(settings.Attributes["AddrNpi"].Value),
                AddressRange = settings.Attributes["AddressRange"].Value
            };
            try
            {
                // A null response or any status other than ESME_ROK leaves connected false.
                pduBindResp resp = client.Connect(host, port, bind, 10000);
                LogPdu(bind, "bind " + bind.SystemId + " to " + host + ":" + port);
                connected = resp != null && resp.Status == CommandStatus.ESME_ROK;
                if (resp != null)
                    LogPdu(resp, "bind_resp " + resp.Status);
                CommonData.log.Write(connected ? "SMSC: соединение установлено " + host + ":" + port : "SMSC: подключение отклонено " + host + ":" + port);
                // Any answer from the SMSC, even a refusal, clears the flag, so the next socket
                // failure is logged again.
                connectFailLogged = false;
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // Only the first of a run of socket failures is logged; other exception types go
                // up to ProcessQueue.
                if (!connectFailLogged)
                    CommonData.log.Write("SMSC: нет соединения с " + host + ":" + port + ": " + e.Message);
                connectFailLogged = true;
            }
        }

        /// <summary>
        /// The session's events run on pool threads, where an exception would end the program.
        /// </summary>
        private static void Safe(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                CommonData.log.Write("SMPPLayer: " + e.Message);
            }
        }

        private void OnDisconnected(SmppClient sender, Exception reason)
        {
            // A disconnect from a session that a later Connect replaced must not mark the current
            // one as down.
            if (sender != client)
                return;
            connected = false;
            CommonData.log.Write("SMSC: соединение разорвано" + (reason == null ? "" : ": " + reason.Message));
        }

        private static void LogPdu(Header pdu, string text)
        {
            CommonData.log.Write((int)pdu.Length, pdu.Command, "seq=" + pdu.Sequence + " " + text);
        }

        /// <summary>
        /// The text in the parts it goes in: one where it fits a single SMS, otherwise parts that
        /// leave room for a concatenation header.
        /// </summary>
        internal static List<string> SplitText(string text, DataCodings coding)
        {
            int single, part;
            PartSizes(coding, out single, out part);
            List<string> parts = new List<string>();
            // Splits by character count using the same sizes as getSMSPartsCount, so a
            // 200-character GSM text gives parts of 153 and 47. An empty text gives one empty
            // part.
            if (text.Length <= single)
                parts.Add(text);
            else
                for (int i = 0; i < text.Length; i += part)
                    parts.Add(text.Substring(i, Math.Min(part, text.Length - i)));
            return parts;
        }

        private void Submit(QueueItem item)
        {
            try
            {
                DataCodings coding = ToDataCoding(item.Coding);
                // The template is filled and transliterated per recipient before splitting, so the
                // number of parts depends on the filled text.
                List<string> parts = SplitText(ParseIfTemplate(item.Text, item.Number, item.UseTranslit), coding);
                // An alias of digits, optionally led by +, gets TON 1 and NPI 1 (international,
                // ISDN); any other alias gets TON 5 and NPI 0 (alphanumeric, unknown).
                bool digits = Regex.IsMatch(item.Alias, "^[+]?[0-9]+$");
                uint packetID = 0;
                for (int i = 0; i < parts.Count; i++)
                {
                    SubmitSm sm = new SubmitSm("", (byte)(digits ? 1 : 5), (byte)(digits ? 1 : 0), item.Alias, item.Ton, item.Npi, item.Number);
                    sm.DataCoding = coding;
                    // Asks the SMSC for a delivery receipt for each part, which OnDeliverSm later
                    // matches.
                    sm.RegisteredDelivery = 1;
                    // The first part's sequence number becomes the packet ID that ties all parts
                    // and their receipts together in History. The concatenation header takes only
                    // its low byte, so 300 goes out as 44.
                    if (i == 0)
                        packetID = sm.Sequence;
                    if (parts.Count > 1)
                        sm.UserDataPdu.Headers.AddConcatenatedShortMessages8bit((byte)packetID, (byte)parts.Count, (byte)(i + 1));
                    sm.ShortMessage = parts[i];
                    // The response handler waits on the lock this thread holds, so the History row
                    // written just below is in place when the handler looks up this sequence.
                    client.Send(sm);
                    LogPdu(sm, "submit_sm to " + item.Number + ": " + parts[i]);
                    OleDbCommand cmd = CommonData.cmdLocal;
                    cmd.Parameters.Clear();
                    // Direction 1 marks a sent part; receipts are stored with 2.
                    cmd.CommandText = "Insert into History (TStamp, Rcpt_ID, PacketID, Sequence, CommandName, Direction, msgText) values (?,?,?,?,'SubmitSm',1,?)";
                    cmd.Parameters.AddWithValue("@TStamp", DateTime.Now);
                    cmd.Parameters.AddWithValue("@Rcpt_ID", item.ID);
                    // Sequence numbers are unsigned 32-bit, so they are stored as long.
                    cmd.Parameters.AddWithValue("@PacketID", (long)packetID);
                    cmd.Parameters.AddWithValue("@Sequence", (long)sm.Sequence);
                    cmd.Parameters.AddWithValue("@msgText", parts[i]);
                    cmd.ExecuteNonQuery();
                }
                // Once every part is sent, the recipient becomes SubmitMode with LastSent stamped;
                // responses move it on from there.
                setRcptStatus(item.SmsID, item.ID, SMSStatus.SubmitMode, "LastSent");
                if (evSubmitResp != null)
                    evSubmitResp(item.SmsID, item.ID, SMSStatus.SubmitMode, null);
            }
            catch (Exception e)
            {
                CommonData.log.Write("SMPPLayer.Submit " + item.Number + ": " + e.Message);
                // A failure on any part marks the whole recipient Error, while the parts already
                // sent stay in History.
                setRcptStatus(item.SmsID, item.ID, SMSStatus.Error, "LastResponse");
                if (evSubmitResp != null)
                    evSubmitResp(item.SmsID, item.ID, SMSStatus.Error, null);
            }
        }

        /// <summary>
        /// The recipient and mailing of the part sent with this sequence, or of the part the SMSC
        /// gave this message id; rcptID is 0 when there is none.
        /// </summary>
        private void FindPart(string where, object value, out int historyID, out int rcptID, out int smsID, out int packetID)
        {
            // All outputs start at 0 so that a miss is seen as rcptID 0.
            historyID = rcptID = smsID = packetID = 0;
            OleDbCommand cmd = CommonData.cmdLocal;
            cmd.Parameters.Clear();
            // where is a column name placed into the SQL; callers pass Sequence or MessageID.
            // Sorting the newest row first means that when several parts share the value, the
            // latest one is taken.
            cmd.CommandText = "Select History.ID, Rcpt_ID, PacketID, SMS_ID from History inner join sms_recipients on sms_recipients.ID=History.Rcpt_ID " +
                "where CommandName='SubmitSm' and " + where + "=? order by History.ID desc";
            cmd.Parameters.AddWithValue("@value", value);
            using (OleDbDataReader dr = cmd.ExecuteReader())
            {
                if (dr.Read())
                {
                    historyID = (int)dr["ID"];
                    rcptID = (int)dr["Rcpt_ID"];
                    packetID = (int)dr["PacketID"];
                    smsID = (int)dr["SMS_ID"];
                }
                dr.Close();
            }
        }

        private void OnSubmitSmResp(SmppClient sender, SubmitSmResp resp)
        {
            lock (work)
            {
                LogPdu(resp, "submit_sm_resp " + resp.Status + " id=" + resp.MessageId);
                int historyID, rcptID, smsID, packetID;
                // Matched by the sequence number Submit stored for the part.
                FindPart("Sequence", (long)resp.Sequence, out historyID, out rcptID, out smsID, out packetID);
                if (rcptID == 0)
                    return;
                OleDbCommand cmd = CommonData.cmdLocal;
                cmd.Parameters.Clear();
                cmd.CommandText = "Update History set MessageID=?, StatusText=? where ID=?";
                // A missing message id is stored as an empty string.
                cmd.Parameters.AddWithValue("@MessageID", resp.MessageId ?? "");
                cmd.Parameters.AddWithValue("@StatusText", resp.Status.ToString());
                cmd.Parameters.AddWithValue("@ID", historyID);
                cmd.ExecuteNonQuery();
                // An error always applies. Sended applies only while the recipient is still
                // SubmitMode, so the first OK of a multi-part message moves it on and a later OK
                // does not overwrite an Error or Delivered set in between.
                SMSStatus status = resp.Status == CommandStatus.ESME_ROK ? SMSStatus.Sended : SMSStatus.Error;
                if (status == SMSStatus.Error || CommonData.getRcptStatus(rcptID) == SMSStatus.SubmitMode)
                {
                    setRcptStatus(smsID, rcptID, status, "LastResponse");
                    if (evSubmitResp != null)
                        evSubmitResp(smsID, rcptID, status, resp);
                }
                // Events run on pool threads, so a receipt can come before its part's response.
                foreach (DeliverSm early in unmatched.ToArray())
                {
                    // Each held receipt is retried now that another MessageID is stored; one that
                    // still matches nothing is added back by OnDeliverSm. The list is copied first
                    // because OnDeliverSm changes it.
                    unmatched.Remove(early);
                    OnDeliverSm(sender, early);
                }
            }
        }

        /// <summary>
        /// Receipts whose message id no part has yet.
        /// </summary>
        private readonly List<DeliverSm> unmatched = new List<DeliverSm>();

        /// <summary>
        /// A delivery receipt: its stat goes to History beside the part it answers, and the
        /// recipient is Delivered once every part of its message is.
        /// </summary>
        private void OnDeliverSm(SmppClient sender, DeliverSm deliver)
        {
            lock (work)
            {
                // An undecodable text becomes empty, so the matches below simply fail.
                string text = SmppClient.GetMessageText(deliver.UserDataPdu.ShortMessage, deliver.DataCoding) ?? "";
                LogPdu(deliver, "deliver_sm from " + deliver.SourceAddr + ": " + text);
                // Receipt texts carry fields such as id:… and stat:DELIVRD. id takes the run of
                // non-space characters after "id:", and stat takes the word after "stat:".
                Match id = Regex.Match(text, @"\bid:(\S+)"), stat = Regex.Match(text, @"\bstat:(\w+)");
                // Every deliver_sm is logged, but only a delivery receipt with an id goes further.
                if (deliver.MessageType != MessageTypes.SMSCDeliveryReceipt || !id.Success)
                    return;
                int historyID, rcptID, smsID, packetID;
                FindPart("MessageID", id.Groups[1].Value, out historyID, out rcptID, out smsID, out packetID);
                if (rcptID == 0)
                {
                    // Held until a later submit_sm_resp stores the matching message id.
                    unmatched.Add(deliver);
                    return;
                }
                OleDbCommand cmd = CommonData.cmdLocal;
                cmd.Parameters.Clear();
                cmd.CommandText = "Insert into History (TStamp, Rcpt_ID, PacketID, MessageID, Sequence, CommandName, Direction, StatusText, msgText) values (?,?,?,?,?,'DeliverSm',2,?,?)";
                cmd.Parameters.AddWithValue("@TStamp", DateTime.Now);
                cmd.Parameters.AddWithValue("@Rcpt_ID", rcptID);
                // The receipt keeps its part's PacketID, so the count below can group a message's
                // parts.
                cmd.Parameters.AddWithValue("@PacketID", packetID);
                cmd.Parameters.AddWithValue("@MessageID", id.Groups[1].Value);
                cmd.Parameters.AddWithValue("@Sequence", (long)deliver.Sequence);
                // Empty when the receipt has no stat field.
                cmd.Parameters.AddWithValue("@StatusText", stat.Groups[1].Value);
                cmd.Parameters.AddWithValue("@msgText", text);
                cmd.ExecuteNonQuery();

                cmd.Parameters.Clear();
                // Counts the message's parts that have no DELIVRD receipt, including parts with no
                // message id yet. With 3 parts and two DELIVRD receipts the count is 1 and the
                // state stays; the third brings it to 0. Any other stat never clears a part.
                cmd.CommandText = "Select count(*) from History where Rcpt_ID=@Rcpt and PacketID=@Packet and CommandName='SubmitSm' and (MessageID is null or MessageID not in " +
                    "(Select MessageID from History where Rcpt_ID=@Rcpt and PacketID=@Packet and CommandName='DeliverSm' and StatusText='DELIVRD'))";
                cmd.Parameters.AddWithValue("@Rcpt", rcptID);
                cmd.Parameters.AddWithValue("@Packet", packetID);
                if ((int)cmd.ExecuteScalar() != 0)
                    return;
                // No time column is stamped for a delivery.
                setRcptStatus(smsID, rcptID, SMSStatus.Delivered, null);
                if (evSubmitResp != null)
                    evSubmitResp(smsID, rcptID, SMSStatus.Delivered, null);
            }
        }

        #endregion
    }
}
