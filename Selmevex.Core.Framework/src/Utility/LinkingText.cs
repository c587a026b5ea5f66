using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Summary description for LinkingText as part of the Selmevex framework. Use this as a means for encapsulating data that needs
/// to have linkable content for display in doc preview, traffic camera reports and the like.
/// </summary>
namespace Selmevex.Core.Framework.Utility {
	/// <summary>
	/// Holds strings, Hyperlink and HyperlinkList objects in order; totalLength counts only text
	/// length and is used as a size hint for output.
	/// </summary>
	public class LinkingText : System.Xml.Serialization.IXmlSerializable, IEquatable<LinkingText> {

		public List<object> Components { get; private set; }
		private int totalLength;

		public int LinkCount {
			get;
			private set;
		}

		/// Convenience method for returning .ToString() on a LinkingText object.
		public string AsText {
			get { return ToString(); }
			set
			{
				Components.Clear();
				totalLength = 0;
				LinkCount = 0;
				Add(value);
			}
		}

		/// Implicitly converts a string into a LinkingText object.
		public static implicit operator LinkingText(string str) {
			return new LinkingText(str);
		}

		public LinkingText() {
			Components = new List<object>();

			totalLength = 0;
			LinkCount = 0;
		}


		/// Creates a new LinkingText object from a string.
		public LinkingText(string initialValue) {
			Components = new List<object>();

			totalLength = initialValue.Length;
			LinkCount = 0;
			Components.Add(initialValue);
		}

		/// Creates a new LinkingText object from a list of Objects.
		public LinkingText(List<object> components) {
			Components = new List<object>();

			totalLength = 0;
			LinkCount = 0;
			foreach(Object o in components) {
				if(o is string) {
					// Any other type throws, so Components keeps to these three kinds.
					Add(o as string);
				} else if(null != o as Hyperlink) {
					Add(o as Hyperlink);
				} else if(null != o as HyperlinkList) {
					Add(o as HyperlinkList);
				} else {
					throw new System.Exception("Unsupported type being added to LinkingText.");
				}
			}
		}

		/// Automatically converts any type into a LinkingText object
		public static LinkingText From(object obj) {
			if(obj == null) {
				return null;
			}

			var str = obj as string;
			var link = obj as Hyperlink;
			var multi = obj as HyperlinkList;
			var txt = obj as LinkingText;

			if(txt != null) {
				return txt;
			} else if(link != null) {
				var ltext = new LinkingText();
				ltext.Add(link);
				return ltext;
			} else if(multi != null) {
				var ltext = new LinkingText();
				ltext.Add(multi);
				return ltext;
			} else if(str != null) {
				return new LinkingText(str);
			} else {
				return new LinkingText(obj.ToString());
			}
		}

		public bool Equals(LinkingText other) {
			if(other == null) {
				return false;
			}

			if(other.Components != null && Components != null) {
				if(other.Components.Count != Components.Count) {
					return false;
				}

				for(int i = 0; i < Components.Count; i++) {
					// Reference inequality is only where the deeper checks start; two items of
					// different kinds count as unequal.
					if(Components[i] != other.Components[i]) {
						if(Components[i] == null || other.Components[i] == null || Components[i].GetType() != other.Components[i].GetType()) {
							return false;
						}

						var thisStr = Components[i] as string;
						var otherStr = other.Components[i] as string;

						if(thisStr != null && otherStr != null && thisStr != otherStr) {
							return false;
						}

						var thisLink = Components[i] as Hyperlink;
						var otherLink = other.Components[i] as Hyperlink;

						if(thisLink != null && otherLink != null && thisLink != otherLink) {
							return false;
						}

						var thisList = Components[i] as HyperlinkList;
						var otherList = other.Components[i] as HyperlinkList;

						if(thisList != null && otherList != null && thisList != otherList) {
							return false;
						}
					}
				}
			}

			return true;
		}

		public override bool Equals(object obj) {
			if(obj == null) {
				return false;
			}

			return Equals(obj as LinkingText);
		}

		// Implementation of the hash code creation algorithm from http://stackoverflow.com/questions/263400/what-is-the-best-algorithm-for-an-overridden-system-object-gethashcode
		public override int GetHashCode() {
			unchecked // Overflow is fine, just wrap
			{
				int hash = 17;
				foreach(var obj in Components) {
					// A null component throws here.
					hash = hash * 23 + obj.GetHashCode();
				}
				return hash;
			}
		}

		public static bool operator ==(LinkingText lt1, LinkingText lt2) {
			if((object)lt1 == null || (object)lt2 == null) {
				return object.Equals(lt1, lt2);
			}

			return lt1.Equals(lt2);
		}

		public static bool operator !=(LinkingText lt1, LinkingText lt2) {
			if((object)lt1 == null || (object)lt2 == null) {
				return !object.Equals(lt1, lt2);
			}

			return !(lt1.Equals(lt2));
		}

		public override string ToString() {
			StringBuilder builder = new StringBuilder(totalLength);
			bool first = true;

			foreach(object o in Components) {
				var str = o as string;
				var link = o as Hyperlink;
				var multi = o as HyperlinkList;

				if(!first) {
					// Components are joined with single spaces in ToString but with nothing in
					// ToSelmevexXml.
					builder.Append(" ");
				}
				first = false;

				if(str != null) {
					builder.Append(str);
				} else if(link != null) {
					builder.Append(link.ToString());
				} else if(multi != null) {
					builder.Append(multi.ToString());
				} else {
					builder.Append(o.ToString());
				}
			}

			return builder.ToString();
		}

		public string ToSelmevexXml() {
			var ret = new StringBuilder(totalLength);

			foreach(var elem in Components) {
				var str = elem as string;
				var link = elem as Hyperlink;

				if(str != null) {
					ret.Append(str);
				} else if(link != null) {
					ret.Append("<Url displayName=\"");
					ret.Append(System.Security.SecurityElement.Escape(link.Text));
					ret.Append("\" href=\"");
					ret.Append(System.Security.SecurityElement.Escape(link.Link?.ToString()));
					ret.Append("\" name=\"");
					ret.Append(System.Security.SecurityElement.Escape(link.Name));
					ret.Append("\" />");
				} else {
					ret.Append(elem.ToString());
				}
			}

			return ret.ToString();
		}

		public void Add(string moreText) {
			totalLength += moreText.Length;
			Components.Add(moreText);
		}

		public void Add(HyperlinkList links) {
			foreach(Hyperlink link in links.Components) {
				totalLength += link.Text.Length;
			}

			LinkCount += links.Components.Count;
			Components.Add(links);
		}

		public void Add(Hyperlink anotherLink) {
			totalLength += anotherLink.Text.Length;
			++LinkCount;
			Components.Add(anotherLink);
		}

		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema() {
			return (null);
		}

		public void ReadXml(System.Xml.XmlReader reader) {
			// On a wrapper element the reader steps inside and calls itself again on a subtree, so
			// a LinkingText element inside that wrapper is found.
			if(reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName != "LinkingText") {
				reader.Read();
				var subReader = reader.ReadSubtree();

				this.ReadXml(subReader);

				subReader.Close();

				return;
			} else if(reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "LinkingText") {
				bool skipReading = false;

				while(skipReading || reader.Read()) {
					skipReading = false;

					switch(reader.NodeType) {
						case System.Xml.XmlNodeType.Element:
							if(reader.LocalName == "HyperlinkList") {
								var obj = new HyperlinkList();
								var subReader = reader.ReadSubtree();

								obj.ReadXml(subReader);
								subReader.Close();

								this.Add(obj);
							} else if(reader.LocalName == "Url") {
								var obj = new Hyperlink();
								var subReader = reader.ReadSubtree();

								obj.ReadXml(subReader);
								subReader.Close();

								this.Add(obj);
							} else if(reader.LocalName == "String") {
								this.Add(reader.ReadElementContentAsString());

								// Tell the loop not to actually read the next element when it loops.
								// This is because ReadElementContentAsString has put us one node
								// "ahead" of where we'd be if we'd processed it the "normal" way.
								// And as written, ReadElementContentAsString calls .Read() once
								// (at the end) in all code paths, so we need to skip that in the
								// loop to put us back in the same place as we'd be if we'd read
								// this element by hand (rather than via the helper methods).
								skipReading = true;
							} else {
								System.Console.WriteLine("Mystery string!");    // Some debugging in case this happens...

								this.Add(reader.ReadElementContentAsString());

								// Same comments as above.
								skipReading = true;
							}

							break;

						case System.Xml.XmlNodeType.Text:
							// Ignore blank lines (keeps them from being added as an empty string
							// to the LT if there happens to be blank lines in the XML file.
							if(reader.Value.Trim().Length > 0) {
								this.Add(reader.Value);
							}

							break;

						default:
							// Do nothing!

							break;
					}
				}
			}

			// Moves past the end of the element so the caller's reader is positioned on the next
			// node.
			reader.Read();
		}

		public void WriteXml(System.Xml.XmlWriter writer) {
			writer.WriteStartElement("LinkingText");

			foreach(object o in this.Components) {
				var ltobj = o as HyperlinkList;

				if(ltobj != null) {
					ltobj.WriteXml(writer);
				} else {
					var link = o as Hyperlink;

					if(link != null) {
						link.WriteXml(writer);
					} else {
						var str = o as string;

						if(str != null) {
							writer.WriteElementString("String", str);
						} else {
							writer.WriteElementString("String", o.ToString());
						}
					}
				}
			}

			writer.WriteEndElement();
		}

		#endregion
	}
}
