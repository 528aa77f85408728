using System;
using System.Text;
using System.Xml;
using System.Globalization;

namespace SollaZa.Registration
{
    public static class RegistrationSerializer
    {
        /// <summary>
        /// Missing file, missing nodes and unparseable values all leave the corresponding field
        /// null instead of throwing.
        /// </summary>
        public static RegistrationState Load(string filename, TimeSpan trialTime, Guid appGuid, string[] keyBlacklist)
        {
            ProductKey key = null;
            DateTime? installTime = null;

            if (System.IO.File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities are never fetched while loading.
                doc.XmlResolver = null;
                doc.Load(filename);

                XmlNode keyNode = doc.SelectSingleNode("Registration/ProductKey");

                if (keyNode != null)
                {
                    try
                    {
                        // A malformed key is ignored, so the state loads with no key.
                        key = KeyParser.StringToKey(keyNode.InnerText);
                    }
                    catch (ArgumentException){
                    }
                }

                XmlNode installTimeNode = doc.SelectSingleNode("Registration/InstallTime");
                if (installTimeNode != null)
                {
                    try
                    {
                        long binaryTime;
                        // The integer form is what Save writes. DateTime.Parse accepts older
                        // plain-text dates. Any failure leaves installTime null.
                        if (long.TryParse(installTimeNode.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out binaryTime))
                        {
                            installTime = DateTime.FromBinary(binaryTime);
                        }
                        else
                        {
                            installTime = DateTime.Parse(installTimeNode.InnerText);
                        }
                    }
                    catch
                    {
                    }
                }

            }

            return new RegistrationState(trialTime, appGuid, key, installTime, keyBlacklist);
        }

        public static void Save(string filename, RegistrationState state)
        {
            // filename must include a directory part, which is created if it is missing.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename));
            // ASCII is enough because only hex digits, dashes and integers are written.
            XmlWriter writer = new XmlTextWriter(filename, Encoding.ASCII);
            writer.WriteStartElement("Registration");
            
            if (state.Key != null)
            {
                writer.WriteStartElement("ProductKey");
                string keyText = KeyParser.KeyToString(state.Key);
                writer.WriteString(keyText);
                writer.WriteEndElement();
            }

            if (state.InstallTime.HasValue)
            {
                writer.WriteStartElement("InstallTime");
                // ToBinary keeps the DateTime Kind, so a local time round-trips through
                // FromBinary.
                writer.WriteString(state.InstallTime.Value.ToBinary().ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.Close();
        }
    }
}
