/*
 * Defines XML-serializable campaign data: a list of campaign file and name pairs, and a campaign
 * that holds named levels. Reading parses a string, logs unknown nodes and attributes as errors
 * instead of rejecting them, and for a campaign runs each level's Fix afterward. Saving writes the
 * object to a file path.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

public class CampaignElement {
    public string file;
    public string name;
}

public class CampaignList {
    public List<CampaignElement> campaigns;
    
    public static CampaignList ReadXML(string text) {
        XmlSerializer serializer = new XmlSerializer(typeof(CampaignList));
        serializer.UnknownNode += new XmlNodeEventHandler(serializerUnknownNode);
        serializer.UnknownAttribute += new XmlAttributeEventHandler(serializerUnknownAttribute);

        TextReader reader = new StringReader(text);
        XmlReaderSettings settings = new XmlReaderSettings();
        // Prohibiting DTDs and clearing the resolver stops the reader from processing document
        // type declarations or loading external resources.
        settings.ProhibitDtd = true;
        settings.XmlResolver = null;
        CampaignList list = (CampaignList) serializer.Deserialize(XmlReader.Create(reader, settings));
        return list;
    }

    /// <summary>
    /// Unknown elements and attributes are only logged: deserialization goes on and leaves them out
    /// of the result.
    /// </summary>
    private static void serializerUnknownNode(object sender, XmlNodeEventArgs e) {
        UnityEngine.Debug.LogError("Unknown Node:" + e.Name + "\t" + e.Text);
    }

    private static void serializerUnknownAttribute(object sender, XmlAttributeEventArgs e) {
        System.Xml.XmlAttribute attr = e.Attr;
        UnityEngine.Debug.LogError("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
    }
    
    public void SaveXML(string filename) {
        XmlSerializer serializer = new XmlSerializer(typeof(CampaignList));
        // The writer creates or overwrites the file at filename and is closed after serializing,
        // so the data is flushed.
        TextWriter textWriter = new StreamWriter(filename);
        serializer.Serialize(textWriter, this);
        textWriter.Close();
    }
}

public class Campaign {
    public string name;
    
    public List<Level> levels;

    
    public void SaveXML(string filename) {
        XmlSerializer serializer = new XmlSerializer(typeof(Campaign));
        TextWriter textWriter = new StreamWriter(filename);
        serializer.Serialize(textWriter, this);
        textWriter.Close();
    }
    
    /// <summary>
    /// Unlike CampaignList.ReadXML, this passes its result through Fix before returning it.
    /// </summary>
    public static Campaign ReadXML(string text) {
        XmlSerializer serializer = new XmlSerializer(typeof(Campaign));
        serializer.UnknownNode += new XmlNodeEventHandler(serializerUnknownNode);
        serializer.UnknownAttribute += new XmlAttributeEventHandler(serializerUnknownAttribute);

        TextReader reader = new StringReader(text);
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.ProhibitDtd = true;
        settings.XmlResolver = null;
        Campaign campaign = (Campaign) serializer.Deserialize(XmlReader.Create(reader, settings));
        campaign.Fix();
        return campaign;
    }
    
    private void Fix() {
        foreach (Level level in levels) {
            level.Fix();
        }
    }

    private static void serializerUnknownNode(object sender, XmlNodeEventArgs e) {
        UnityEngine.Debug.LogError("Unknown Node:" + e.Name + "\t" + e.Text);
    }

    private static void serializerUnknownAttribute(object sender, XmlAttributeEventArgs e) {
        System.Xml.XmlAttribute attr = e.Attr;
        UnityEngine.Debug.LogError("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
    }
}
