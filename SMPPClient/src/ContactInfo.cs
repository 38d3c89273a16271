namespace SMPPClient
{
    /// <summary>
    /// A recipient's address as the address book and a mailing hold it.
    /// </summary>
    public class ContactInfo
    {
        public string Number;
        public byte Ton;
        public byte Npi;

        public ContactInfo(string number, byte ton, byte npi)
        {
            Number = number;
            Ton = ton;
            Npi = npi;
        }
    }

    /// <summary>
    /// Edit manages the address book; Select picks contacts and groups for a mailing.
    /// </summary>
    public enum AddressBookMode : int { Edit, Select }

    public enum ComboType : int { cmbPriority, cmbCoding }

    /// <summary>
    /// A window the main menu can print, preview or open in the report designer.
    /// </summary>
    public interface IPrintableDocument
    {
        void Print(Reports.frLayer.Mode mode);
    }
}
