/*
 * Loads plate descriptions from the Plates text resource and keeps the plate atlas textures.
 * Initialize clears the list and streams the XML through SmallXmlParser with PlatesHandler, then
 * loads the atlases. PlatesHandler appends one PlateDescription per Plate element and attaches the
 * Param elements that follow to it. Config.PlatesReached must already be filled, because each
 * plate's Reached flag is copied from it during parsing. GetAtlas maps a plate index to an atlas
 * and rewrites the index to a cell within that atlas.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Xml;
using UnityEngine;

public class Plates
{
    public class PlateDescription
    {
        public byte N;
        public int Price;

        public string StrName;
        public string StrInfo;
        public string StrFeat;

        public bool Reached;

        public readonly Dictionary<string, string> Params = new Dictionary<string, string>();
    }

    private class PlatesHandler : SmallXmlParser.IContentHandler
    {
        private PlateDescription _plate;
        /// <summary>
        /// Numbers plates in document order from 0; PlatesReached is checked against this number,
        /// not against anything in the XML.
        /// </summary>
        private byte _n;

        public void OnStartElement(string name, SmallXmlParser.IAttrList attrs)
        {
            switch (name)
            {
                case "Plate":
                    _plate = new PlateDescription { N = _n++ };
                    for (var i = 0; i < attrs.Length; i++)
                    {
                        switch (attrs.Names[i])
                        {
                            case "name":
                                _plate.StrName = attrs.Values[i];
                                break;
                            case "info":
                                _plate.StrInfo = attrs.Values[i];
                                break;
                            case "feat":
                                _plate.StrFeat = attrs.Values[i];
                                break;
                            case "price":
                                // The invariant culture keeps parsing the same on every device
                                // locale. A value that is not an integer throws and stops the
                                // load.
                                _plate.Price = int.Parse(attrs.Values[i], CultureInfo.InvariantCulture);
                                break;
                        }
                    }

                    _plate.Reached = Config.PlatesReached.Contains(_plate.N);

                    PlateDescriptions.Add(_plate);
                    break;

                case "Param":
                    if (_plate != null)
                    {
                        // The first attribute value is the key and the second is the value, in
                        // attribute order. A repeated key keeps the last value, and a Param before
                        // any Plate is ignored.
                        _plate.Params[attrs.Values[0]] = attrs.Values[1];
                    }
                    break;
            }
        }

        public void OnStartParsing(SmallXmlParser parser)
        {
        }

        public void OnEndParsing(SmallXmlParser parser)
        {
        }

        public void OnEndElement(string name)
        {
        }

        public void OnChars(string s)
        {
        }

        public void OnIgnorableWhitespace(string s)
        {
        }

        public void OnProcessingInstruction(string name, string text)
        {
        }
    }

    public static List<PlateDescription> PlateDescriptions = new List<PlateDescription>();

    public static int SizePerAtlasX = 8;
    public static int SizePerAtlasY = 8;

    private static readonly Texture[] Atlases = new Texture[1];

    public static void Initialize()
    {
        // Clearing first means calling Initialize again replaces the list instead of appending
        // duplicates.
        PlateDescriptions.Clear();

        var l = Resources.Load<TextAsset>("Plates");
        var r = new StringReader(l.text);
        var p = new SmallXmlParser();
        p.Parse(r, new PlatesHandler());
        r.Close();

        Debug.Log("Loaded plates: " + PlateDescriptions.Count.ToString(CultureInfo.InvariantCulture));

        for (var a = 0; a < Atlases.Length; a++)
        {
            Atlases[a] = Resources.Load<Texture>("worlds/_generic/plates_atlas_" + a);
        }
    }

    public static Texture GetAtlas(ref int i)
    {
        var totalPerAtlas = SizePerAtlasX * SizePerAtlasY;
        // An 8×8 grid puts 64 cells in an atlas: s is the atlas number and i is left as the cell
        // within it, so index 10 stays 10 in atlas 0.
        var s = Mathf.FloorToInt(i/(float) totalPerAtlas);
        i = i - totalPerAtlas*s;

        return Atlases[s];
    }
}
