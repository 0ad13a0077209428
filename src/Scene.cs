/*
 * XML layout of a fortress as a flat array of Cube records, each holding an element name, position
 * and Euler rotation. SetCubes turns live blocks into records, optionally shifting them toward the
 * origin, and CreateXML writes them to a file. ReadXML parses text back, and getCubes rebuilds
 * unplaced Blocks, which Bastion.LoadScene then positions and spawns.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

public class Scene {
    public Cube[] cubes;

    /// <summary>
    /// Normalizing subtracts the rounded mean x and z and the floored lowest y. Blocks at (0,1.5,0)
    /// and (4,2,6) give the offset (2,1,3) and are stored as (-2,0.5,-3) and (2,1,3).
    /// </summary>
    public void SetCubes(Dictionary<int, Block> blocks, bool normalize_coordinates) {
        Vector3 offset = Vector3.zero;
        if (normalize_coordinates && blocks.Count > 0) {
            float min_y = float.PositiveInfinity;
            foreach (Block block in blocks.Values) {
                offset += block.original_element.position;
                min_y = Mathf.Min(min_y, block.original_element.position.y);
            }
            offset /= blocks.Count;
            offset.x = Mathf.Round(offset.x);
            offset.y = Mathf.Floor(min_y);
            offset.z = Mathf.Round(offset.z);
        }
        cubes = new Cube[blocks.Count];
        int i = 0;
        foreach (Block block in blocks.Values) {
            cubes[i] = ToScene(block);
            cubes[i].pos -= offset;
            i++;
        }
    }

    public List<Block> getCubes(Dictionary<Element.Name, Element> elements) {
        List<Block> blocks = new List<Block>();
        for (int i = 0; i < cubes.Length; i++) {
            blocks.Add(FromScene(cubes[i], elements));
        }
        return blocks;
    }

    public Block FromScene(Cube c, Dictionary<Element.Name, Element> elements) {
        Block block = new Block();
        // Parsing is case-sensitive and throws on a name that is not an Element.Name.
        Element.Name name = (Element.Name)System.Enum.Parse(typeof(Element.Name), c.el, false);
        if (elements.ContainsKey(name)) {
            block.original_element.element = elements[name];
        } else {
            throw new System.Exception("Cannon find element " + c.el);
        }
        block.original_element.position = c.pos;
        // Rotation is stored as Euler angles, so the restored quaternion matches in orientation,
        // not necessarily in components.
        block.original_element.rotation = Quaternion.Euler(c.rot);
        return block;
    }

    public Cube ToScene(Block o) {
        return new Cube() {
            el = o.original_element.element.name.ToString(),
            pos = o.original_element.position,
            rot = o.original_element.rotation.eulerAngles
        };
    }

    public void CreateXML(string filename) {
        XmlSerializer serializer = new XmlSerializer(typeof(Scene));
        TextWriter writer = new StreamWriter(filename);
        serializer.Serialize(writer, this);
        writer.Close();
        Debug.Log("Scene saved to " + filename);
    }

    private static void serializerUnknownNode(object sender, XmlNodeEventArgs e) {
        Debug.LogError("Unknown Node:" + e.Name + "\t" + e.Text);
    }
    private static void serializerUnknownAttribute(object sender, XmlAttributeEventArgs e) {
        System.Xml.XmlAttribute attr = e.Attr;
        Debug.LogError("Unknown attribute " +
        attr.Name + "='" + attr.Value + "'");
    }
    public class Cube {
        public string el;
        public Vector3 pos;
        public Vector3 rot;
    }

    /// <summary>
    /// Unknown nodes and attributes are logged and skipped rather than failing the read.
    /// </summary>
    public static Scene ReadXML(string text) {
        XmlSerializer serializer = new XmlSerializer(typeof(Scene));
        serializer.UnknownNode += new XmlNodeEventHandler(serializerUnknownNode);
        serializer.UnknownAttribute += new XmlAttributeEventHandler(serializerUnknownAttribute);
        TextReader reader = new StringReader(text);
        // With XmlResolver null, no external resources referenced by the text are fetched.
        XmlReader xml_reader = XmlReader.Create(reader, new XmlReaderSettings { XmlResolver = null });

        return (Scene)serializer.Deserialize(xml_reader);
    }
}
