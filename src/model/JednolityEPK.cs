/*
 * Parses a JPK XML document into an in-memory model: a header, the subject, invoices, invoice
 * lines, and sales and purchase register rows. WczytajPlikJPK searches the document root section
 * by section, finds the section elements by tag name, and hands each child node of a found element
 * to the PrzpiszPole method of the matching model class, which decides which property that node
 * fills. Header and subject values collect into one object each. Each invoice, invoice line, sales
 * row and purchase row becomes a new object appended to its list. Every sales and purchase row is
 * parsed twice, once into the plain shape and once into the V7M shape.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection.Metadata;
using System.Xml;
using PriveTec.ImporterJPK._dodatek.model._JednolityEPK;
using PriveTec.ImporterJPK.Utils;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.Types;


namespace PriveTec.ImporterJPK._dodatek.model
{
    public class JednolityEPK
    { 
        public Naglowek Naglowek { get; set; }
        public PodmiotJPK Podmiot { get; set; }
        public List<FakturaJPK> Faktury { get; set; }
        public List<FakturaJPKWiersz> FakturaWiersze { get; set; }
        public List<SprzedazJPK> LSprzedaz { get; set; }
        public List<ZakupJPK> LZakup { get; set; }
        public List<SprzedazJPK_V7M> LSprzedaz_V7M { get; set; }
        public List<ZakupJPK_V7M> LZakup_V7M { get; set; }

        /// <summary>
        /// Every property starts non-null, so callers can read the header or enumerate the lists
        /// before any file has been loaded.
        /// </summary>
        public JednolityEPK()
        {
            Naglowek = new Naglowek();
            Podmiot = new PodmiotJPK();
            Faktury = new List<FakturaJPK>();
            FakturaWiersze = new List<FakturaJPKWiersz>();
            LSprzedaz = new List<SprzedazJPK>();
            LZakup = new List<ZakupJPK>();
            LSprzedaz_V7M = new List<SprzedazJPK_V7M>();
            LZakup_V7M = new List<ZakupJPK_V7M>();
        }
        /// <summary>
        /// Replaces the header, subject, invoice, invoice-line, sales and purchase collections with
        /// fresh objects, then fills them in a fixed section order. Sections do not depend on each
        /// other, so a section missing from the file just leaves its list empty. The document must
        /// have a root element, because a null DocumentElement makes the first GetElementsByTagName
        /// call throw.
        /// </summary>
        public void WczytajPlikJPK(XmlDocument doc)
        {
            Naglowek = new Naglowek();
            Podmiot = new PodmiotJPK();
            Faktury = new List<FakturaJPK>();
            FakturaWiersze = new List<FakturaJPKWiersz>();
            LSprzedaz = new List<SprzedazJPK>();
            LZakup = new List<ZakupJPK>();

            XmlElement root = doc.DocumentElement;

            /* KC Nagłówek pliku*/
            XmlNodeList naglowek = root.GetElementsByTagName("tnsb:Naglowek");
            // GetElementsByTagName matches the qualified name as written, so each prefix has to be
            // tried separately. The first name that yields any element wins, and elements under
            // the other prefixes are then ignored. For example, in a file using tns:Naglowek the
            // tnsb lookup returns 0 elements and the tns list is used.
            if (naglowek.Count == 0)
                naglowek = root.GetElementsByTagName("tns:Naglowek");
            if(naglowek.Count == 0)
                naglowek = root.GetElementsByTagName("tnsa:Naglowek");
            if (naglowek.Count == 0)
                naglowek = root.GetElementsByTagName("Naglowek");

            // The child nodes of each header element are passed one by one to
            // Naglowek.PrzpiszPole. If several header elements match, later values overwrite
            // earlier ones.
            foreach (XmlNode naglowek_child in naglowek)
            {
                foreach (XmlNode naglowek_external_child in naglowek_child)
                {
                    this.Naglowek.PrzpiszPole(naglowek_external_child);
                }
            }

            /* KP Podmiot pliku */
            XmlNodeList podmiot = root.GetElementsByTagName("tnsb:Podmiot1");
            // Uses the same prefix order as the header: tnsb, tns, tnsa, then the bare name.
            if (podmiot.Count == 0)
                podmiot = root.GetElementsByTagName("tns:Podmiot1");
            if (podmiot.Count == 0)
                podmiot = root.GetElementsByTagName("tnsa:Podmiot1");
            if (podmiot.Count == 0)
                podmiot = root.GetElementsByTagName("Podmiot1");

            foreach (XmlNode podmiot_child in podmiot)
            {
                foreach (XmlNode podmiot_name in podmiot_child)
                {
                    this.Podmiot.PrzpiszPole(podmiot_name);
                }

            }

            /* KF Faktury*/
            XmlNodeList faktura = root.GetElementsByTagName("Faktura");
            // Unlike the header and subject, invoices try the bare name first and then fall back
            // to tns, tnsa and tnsb.
            if (faktura.Count == 0)
                faktura = root.GetElementsByTagName("tns:Faktura");
            if (faktura.Count == 0)
                faktura = root.GetElementsByTagName("tnsa:Faktura");
            if (faktura.Count == 0)
                faktura = root.GetElementsByTagName("tnsb:Faktura");

            // Creates one new FakturaJPK per matched element, in document order, and its child
            // elements fill its properties.
            foreach (XmlNode fakt_child in faktura)
            {
                FakturaJPK fakt = new FakturaJPK();

                foreach (XmlNode fakt_element in fakt_child)
                {
                    fakt.PrzpiszPole(fakt_element);
                }
                Faktury.Add(fakt);
            }

            /* KP FakturyWiersz*/
            XmlNodeList faktura_wiersz = root.GetElementsByTagName("FakturaWiersz");
            if (faktura_wiersz.Count == 0)
                faktura_wiersz = root.GetElementsByTagName("tns:FakturaWiersz");
            if (faktura_wiersz.Count == 0)
                faktura_wiersz = root.GetElementsByTagName("tnsa:FakturaWiersz");
            if (faktura_wiersz.Count == 0)
                faktura_wiersz = root.GetElementsByTagName("tnsb:FakturaWiersz");

            // Lines are stored in a flat list separate from Faktury; nothing here attaches a line
            // to its invoice object.
            foreach (XmlNode fakt_wier_child in faktura_wiersz)
            {
                FakturaJPKWiersz fakt_wier = new FakturaJPKWiersz();

                foreach (XmlNode fakt_wier_element in fakt_wier_child)
                {
                    fakt_wier.PrzpiszPole(fakt_wier_element);
                }
                FakturaWiersze.Add(fakt_wier);
            }

            /* KF Sprzedaz*/
            XmlNodeList SprzedazWiersz = root.GetElementsByTagName("tnsa:SprzedazWiersz");
            // Sales rows try tnsa first, then tnsb, tns and the bare name.
            if (SprzedazWiersz.Count == 0)
                SprzedazWiersz = root.GetElementsByTagName("tnsb:SprzedazWiersz");
            if (SprzedazWiersz.Count == 0)
                SprzedazWiersz = root.GetElementsByTagName("tns:SprzedazWiersz");
            if (SprzedazWiersz.Count == 0)
                SprzedazWiersz = root.GetElementsByTagName("SprzedazWiersz");

            foreach (XmlNode SpWieChild in SprzedazWiersz)
            {
                SprzedazJPK SpWie = new SprzedazJPK();
                // Both shapes are built from the same source row.
                SprzedazJPK_V7M SpWie_V7M = new SprzedazJPK_V7M();

                foreach (XmlNode SpWieElement in SpWieChild)
                {
                    // Every child element is offered to both objects, so a field declared in both
                    // classes ends up filled in both. The return value is reassigned, so whatever
                    // PobierzProperties returns becomes the row.
                    SpWie = SpWie.PrzpiszPole(SpWieElement);
                    SpWie_V7M = SpWie_V7M.PrzpiszPole(SpWieElement);
                }

                // Both objects are appended for every row, so each sales element adds exactly one
                // entry to each list.
                this.LSprzedaz.Add(SpWie);
                this.LSprzedaz_V7M.Add(SpWie_V7M);
            }

            /* KF Zakup*/
            XmlNodeList ZakupWiersz = root.GetElementsByTagName("tnsa:ZakupWiersz");
            if (ZakupWiersz.Count == 0)
                ZakupWiersz = root.GetElementsByTagName("tnsb:ZakupWiersz");
            if (ZakupWiersz.Count == 0)
                ZakupWiersz = root.GetElementsByTagName("tns:ZakupWiersz");
            if (ZakupWiersz.Count == 0)
                ZakupWiersz = root.GetElementsByTagName("ZakupWiersz");

            // Purchase rows mirror the sales handling, with the same prefix order and the same
            // plain and V7M pair built from each element.
            foreach (XmlNode ZaWieChild in ZakupWiersz)
            {

                ZakupJPK ZaWie = new ZakupJPK();
                ZakupJPK_V7M ZaWie_V7M = new ZakupJPK_V7M();

                foreach (XmlNode ZaWieElement in ZaWieChild)
                {
                    ZaWie = ZaWie.PrzpiszPole(ZaWieElement);
                    ZaWie_V7M = ZaWie_V7M.PrzpiszPole(ZaWieElement);
                }

                this.LZakup.Add(ZaWie);
                this.LZakup_V7M.Add(ZaWie_V7M);
            }
        }

    }
}
