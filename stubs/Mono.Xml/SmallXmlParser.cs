// Replacement for Mono.Xml.SmallXmlParser (Mono's internal SAX-like XML parser): hands on to System.Xml's XmlReader.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Mono.Xml
{
	/// <summary>Reads an XML document and reports its nodes, in document order, to an IContentHandler.</summary>
	public class SmallXmlParser
	{
		public interface IContentHandler
		{
			void OnStartParsing(SmallXmlParser parser);
			void OnEndParsing(SmallXmlParser parser);
			void OnStartElement(string name, IAttrList attrs);
			void OnEndElement(string name);
			void OnProcessingInstruction(string name, string text);
			void OnChars(string text);
			void OnIgnorableWhitespace(string text);
		}

		public interface IAttrList
		{
			int Length { get; }
			string[] Names { get; }
			string[] Values { get; }
		}

		class AttrList : IAttrList
		{
			public readonly List<string> NameList = new List<string>();
			public readonly List<string> ValueList = new List<string>();

			public int Length
			{
				get { return NameList.Count; }
			}

			public string[] Names
			{
				get { return NameList.ToArray(); }
			}

			public string[] Values
			{
				get { return ValueList.ToArray(); }
			}
		}

		public void Parse(TextReader input, IContentHandler handler)
		{
			XmlReaderSettings settings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Ignore,
				IgnoreComments = true,
				CloseInput = false
			};
			handler.OnStartParsing(this);
			using (XmlReader reader = XmlReader.Create(input, settings))
			{
				// Malformed input makes XmlReader throw an XmlException here, where Mono's parser
				// throws its own SmallXmlParserException.
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							string name = reader.Name;
							bool isEmpty = reader.IsEmptyElement;
							AttrList attrs = new AttrList();
							while (reader.MoveToNextAttribute())
							{
								attrs.NameList.Add(reader.Name);
								attrs.ValueList.Add(reader.Value);
							}
							reader.MoveToElement();
							handler.OnStartElement(name, attrs);
							if (isEmpty)
							{
								handler.OnEndElement(name);
							}
							break;

						case XmlNodeType.EndElement:
							handler.OnEndElement(reader.Name);
							break;

						case XmlNodeType.Text:
						case XmlNodeType.CDATA:
							handler.OnChars(reader.Value);
							break;

						case XmlNodeType.Whitespace:
						case XmlNodeType.SignificantWhitespace:
							handler.OnIgnorableWhitespace(reader.Value);
							break;

						case XmlNodeType.XmlDeclaration:
						case XmlNodeType.ProcessingInstruction:
							handler.OnProcessingInstruction(reader.Name, reader.Value);
							break;
					}
				}
			}
			handler.OnEndParsing(this);
		}
	}
}
