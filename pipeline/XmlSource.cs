/*
 * Carries map, ent and emitter XML files through the XNA content pipeline without parsing them.
 * Each importer reads the whole file into the Text of its own XmlSource subclass, and the
 * pass-through processor hands that object on as it is. The matching writer then stores Text in
 * the .xnb. All three importers claim the .xml extension and differ only in display name and
 * output type. The type chosen for an asset decides which writer runs, and each writer names, by
 * string, the runtime type and reader that must read back exactly the layout XmlSourceWriter
 * emits.
 */
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace BeeStruction.Pipeline
{
    /// <summary>
    /// The XML text of a map, an ent or an emitter, written as an int32 character count followed
    /// by the characters.
    /// </summary>
    public abstract class XmlSource
    {
        public string Text;
    }

    /// <summary>
    /// The empty subclasses give each kind of XML its own type, and the pipeline uses that type to
    /// pair an importer with a writer.
    /// </summary>
    public class MapSource : XmlSource { }
    public class EntSource : XmlSource { }
    public class EmitterSource : XmlSource { }

    /// <summary>
    /// The new() constraint lets Import build the concrete source type through the generic
    /// parameter.
    /// </summary>
    public abstract class XmlSourceImporter<T> : ContentImporter<T> where T : XmlSource, new()
    {
        public override T Import(string filename, ContentImporterContext context)
        {
            // ReadAllText detects the encoding from a byte order mark and throws if the file is
            // missing. The text is kept whole and is not checked as XML here.
            return new T { Text = File.ReadAllText(filename) };
        }
    }

    [ContentImporter(".xml", DisplayName = "Map XML", DefaultProcessor = "PassThroughProcessor")]
    public class MapImporter : XmlSourceImporter<MapSource> { }

    [ContentImporter(".xml", DisplayName = "Ent XML", DefaultProcessor = "PassThroughProcessor")]
    public class EntImporter : XmlSourceImporter<EntSource> { }

    [ContentImporter(".xml", DisplayName = "Emitter XML", DefaultProcessor = "PassThroughProcessor")]
    public class EmitterImporter : XmlSourceImporter<EmitterSource> { }

    public abstract class XmlSourceWriter<T> : ContentTypeWriter<T> where T : XmlSource
    {
        protected override void Write(ContentWriter output, T value)
        {
            // Writes an int32 count of UTF-16 chars (not bytes), then the chars in the writer's
            // text encoding. For example, "ab" writes 2 and then two chars, so a reader must read
            // that many chars. A null Text throws here.
            output.Write(value.Text.Length);
            output.Write(value.Text.ToCharArray());
        }
    }

    [ContentTypeWriter]
    public class MapWriter : XmlSourceWriter<MapSource>
    {
        /// <summary>
        /// These are plain assembly-qualified strings, resolved only when the content is loaded at
        /// runtime, so renaming a runtime class means editing the string here too.
        /// </summary>
        public override string GetRuntimeType(TargetPlatform targetPlatform) { return "BeeStruction.Map, BeeStruction"; }
        public override string GetRuntimeReader(TargetPlatform targetPlatform) { return "BeeStruction.MapXnbReader, BeeStruction"; }
    }

    [ContentTypeWriter]
    public class EntWriter : XmlSourceWriter<EntSource>
    {
        public override string GetRuntimeType(TargetPlatform targetPlatform) { return "BeeStruction.Ent, BeeStruction"; }
        public override string GetRuntimeReader(TargetPlatform targetPlatform) { return "BeeStruction.EntXnbReader, BeeStruction"; }
    }

    [ContentTypeWriter]
    public class EmitterWriter : XmlSourceWriter<EmitterSource>
    {
        public override string GetRuntimeType(TargetPlatform targetPlatform) { return "ProjectMercury.Emitters.Emitter, ProjectMercury"; }
        public override string GetRuntimeReader(TargetPlatform targetPlatform) { return "ProjectMercury.Emitters.EmitterReader, ProjectMercury"; }
    }
}
