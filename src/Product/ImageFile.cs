/*
 * Serialises an image's name and URL, as a data contract or as attributes of an ImageFile element,
 * the shape the catalog XML builds.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Lanlanix.BrivoTia.Product
{
    [DataContract]
    [XmlRoot(ElementName = "ImageFile", IsNullable = false)]
    public class ImageFile
    {
        [DataMember]
        [XmlAttribute]
        public string Name { get; set; }

        [DataMember]
        [XmlAttribute]
        public string URL { get; set; }
    }
}
