/// <summary>
/// Holds a named encryption configuration (passphrase, iteration count, mode, enabled flag,
/// key-size choice, an RSA provider, and a key and vector derived on demand) and moves it to and
/// from XML. Changing the passphrase or the iteration count discards the derived key and vector, so
/// the next read of DerivedKey or DerivedVector calls btb.was(this) again. LoadFromXml and
/// SaveToXml wrap ReadXml and WriteXml with a reader and writer over strings. ReadXml assigns
/// fields directly and so bypasses the property setters and their resets.
/// </summary>
internal class EncryptionSettings {
    private string name;
    private string passphrase;
    private int iterationCount = caq.xsy(7);
    private bool enabled;
    private btj mode;
    private bool useLargeKey = caq.xsy(2) != 0;
    private System.Security.Cryptography.RSACryptoServiceProvider rsa = btg.wcg();
    private byte[] derivedKey;
    private byte[] derivedVector;
    public string Name { get => name; set => name = value; }
    public string Passphrase {
        get => passphrase;
        set {
            // Only a real change resets state: a new RSA provider is created and both derived
            // arrays are cleared, so they are rebuilt lazily on next access.
            if (value != passphrase)
            {
                passphrase = value;
                rsa = btg.wcg();
                derivedKey = null;
                derivedVector = null;
            }
        }
    }
    public int IterationCount {
        get => iterationCount;
        set {
            // Values outside the inclusive range caq.xsy(7) to caq.xsy(8) are rejected before any
            // state changes; the field default sits at the lower bound.
            if (value < caq.xsy(7) || value > caq.xsy(8))
            {
                throw new System.ArgumentOutOfRangeException(can.xss(34113), can.xss(34535));
            }
            // Setting the same count keeps the cached derived key and vector.
            if (value != iterationCount)
            {
                iterationCount = value;
                derivedKey = null;
                derivedVector = null;
            }
        }
    }
    public btj Mode { get => mode; set => mode = value; }
    public bool Enabled { get => enabled; set => enabled = value; }
    public bool UseLargeKey { get => useLargeKey; set => useLargeKey = value; }
    /// <summary>
    /// Toggling UseLargeKey changes this size but does not clear the derived key or vector.
    /// </summary>
    public int KeySize => useLargeKey ? caq.xsy(10) : caq.xsy(9);
    internal System.Security.Cryptography.RSACryptoServiceProvider Rsa => rsa;
    internal byte[] DerivedKey {
        get {
            // When the cache is empty, btb.was(this) is called and whatever the field then holds
            // is returned; DerivedVector below follows the same pattern.
            if (derivedKey == null)
            {
                btb.was(this);
            }
            return derivedKey;
        }
        set => derivedKey = value;
    }
    internal byte[] DerivedVector {
        get {
            if (derivedVector == null)
            {
                btb.was(this);
            }
            return derivedVector;
        }
        set => derivedVector = value;
    }
    public virtual void LoadFromXml(string xml) {
        // The reader reads the string itself, using a node type from caq.xsy(2), and DTD
        // processing is prohibited before ReadXml consumes it.
        System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(xml, (System.Xml.XmlNodeType)caq.xsy(2), null);
        reader.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
        ReadXml(reader);
        reader.Close();
    }
    public virtual string SaveToXml(bool includeSecrets) {
        System.IO.StringWriter stringWriter = new System.IO.StringWriter();
        System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(stringWriter);
        WriteXml(xmlWriter, includeSecrets);
        // Closing the writer before reading the StringWriter flushes any buffered output into it.
        xmlWriter.Close();
        string result = stringWriter.ToString();
        stringWriter.Close();
        return result;
    }
    public virtual void ReadXml(System.Xml.XmlReader reader) {
        // Consumes the wrapper start element; the loop then accepts child elements in any order,
        // each branch reading its whole element before continue moves to the next sibling.
        reader.ReadStartElement();
        while (reader.IsStartElement())
        {
            string elementName = reader.Name;
            if (elementName == can.xss(34405))
            {
                derivedVector = btg.wbw(reader, can.xss(34405));
                continue;
            }
            if (elementName == can.xss(34422))
            {
                enabled = bool.Parse(reader.ReadElementString());
                continue;
            }
            if (elementName == can.xss(34370))
            {
                mode = (btj)System.Enum.Parse(typeof(btj), reader.ReadElementString());
                continue;
            }
            if (elementName == can.xss(34391))
            {
                useLargeKey = bool.Parse(reader.ReadElementString());
                continue;
            }
            if (elementName == can.xss(34481))
            {
                // Parsed with the invariant culture and checked against the same range as the
                // IterationCount setter, but stored in the field directly, so cached derived
                // values are not cleared.
                int count = int.Parse(reader.ReadElementString(), System.Globalization.CultureInfo.InvariantCulture);
                if (count < caq.xsy(7) || count > caq.xsy(8))
                {
                    throw new System.ArgumentOutOfRangeException(can.xss(34113), can.xss(34535));
                }
                iterationCount = count;
                continue;
            }
            if (elementName == can.xss(34527))
            {
                name = reader.ReadElementString();
                continue;
            }
            if (elementName == can.xss(34437))
            {
                // Assigned to the field rather than the property, so the RSA provider and the
                // derived arrays are left as they are.
                passphrase = reader.ReadElementString();
                continue;
            }
            if (elementName == can.xss(34477))
            {
                // Loads the element into the existing RSA provider instead of creating a new one.
                btg.wbz(rsa, reader, can.xss(34477));
                continue;
            }
            if (elementName == can.xss(34453))
            {
                derivedKey = btg.wbw(reader, can.xss(34453));
                continue;
            }
            // An unrecognised element name aborts the read with an InvalidOperationException
            // naming it; elements read before it have already changed the fields.
            string format = can.xss(34341);
            throw new System.InvalidOperationException(string.Format(format, reader.Name));
        }
        reader.ReadEndElement();
    }
    public virtual void WriteXml(System.Xml.XmlWriter writer, bool includeSecrets) {
        writer.WriteStartElement(can.xss(34329));
        writer.WriteElementString(can.xss(34812), Name);
        // The passphrase is written only when includeSecrets is true.
        if (includeSecrets)
        {
            writer.WriteElementString(can.xss(34752), Passphrase);
        }
        // includeSecrets is passed along with the RSA provider to btg.wby.
        btg.wby(Rsa, writer, can.xss(34768), includeSecrets);
        if (includeSecrets)
        {
            // Reading DerivedKey and DerivedVector here can trigger derivation first if the caches
            // were cleared.
            writer.WriteElementString(can.xss(34722), System.Convert.ToBase64String(DerivedKey));
            writer.WriteElementString(can.xss(34676), System.Convert.ToBase64String(DerivedVector));
        }
        writer.WriteElementString(can.xss(34746), IterationCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // Enabled is written only when true, Mode only when nonzero, and UseLargeKey only when
        // false; when an element is absent, ReadXml leaves the current field value untouched.
        if (Enabled)
        {
            writer.WriteElementString(can.xss(34629), Enabled.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        if (Mode != 0)
        {
            writer.WriteElementString(can.xss(34607), Mode.ToString());
        }
        if (!UseLargeKey)
        {
            writer.WriteElementString(can.xss(34620), UseLargeKey.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        writer.WriteEndElement();
    }
}
