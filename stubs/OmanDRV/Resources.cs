// Stand-in for the Orderman SDK: the terminal's resources. Init(path) reads the layouts of the
// program from that folder, in this plain-text format:
//   <Form>.layout   one control per line: <Type> <name> [postback] [records=<DEF>] [text=<text>]
//                   (Type: Button, Label, Textbox, Keyboard, List, PaintTouch, ProgressBar, Fax,
//                   Panel; records= names the record definition of a list; text= runs to the end
//                   of the line)
//   records.def     one record definition per line: <NAME> <number of cells>
//   keyboards.txt   one keyboard definition name per line
//   themes.txt      one theme name per line
// Lines starting with # are comments. Images are blank placeholders, one per id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ORDERMAN.OmanDRV.Hermes.Data;

namespace ORDERMAN.OmanDRV.Hermes.Resources
{
    public class Image
    {
        internal Image(int id)
        {
            Id = id;
        }

        internal int Id { get; }
    }

    public class KeyboardDefinition
    {
        internal KeyboardDefinition(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }

    /// <summary>Read-only lookup by key.</summary>
    public class ResourceIndex<TKey, TValue>
    {
        private readonly Func<TKey, TValue> _get;

        internal ResourceIndex(Func<TKey, TValue> get)
        {
            _get = get;
        }

        public TValue this[TKey key] => _get(key);
    }

    internal class LayoutControl
    {
        public string Type, Name, Records, Text;
        public bool Postback;
    }

    public class HermesResources
    {
        private readonly SimulatedTerminal _terminal;
        private readonly Dictionary<int, Image> _images = new Dictionary<int, Image>();
        private readonly Dictionary<string, KeyboardDefinition> _keyboards = new Dictionary<string, KeyboardDefinition>();
        private readonly Dictionary<string, RecordDefinition> _records = new Dictionary<string, RecordDefinition>();
        private readonly Dictionary<string, List<LayoutControl>> _layouts = new Dictionary<string, List<LayoutControl>>();
        private string _path;

        internal HermesResources(SimulatedTerminal terminal)
        {
            _terminal = terminal;
            Images = new ResourceIndex<int, Image>(id =>
            {
                lock (_images)
                {
                    if (!_images.ContainsKey(id))
                        _images[id] = new Image(id);
                    return _images[id];
                }
            });
            KeyboardDefinitions = new ResourceIndex<string, KeyboardDefinition>(name => _keyboards[name]);
            RecordDefinitions = new ResourceIndex<string, RecordDefinition>(name => _records[name]);
        }

        public ResourceIndex<int, Image> Images { get; }
        public ResourceIndex<string, KeyboardDefinition> KeyboardDefinitions { get; }
        public ResourceIndex<string, RecordDefinition> RecordDefinitions { get; }

        private static IEnumerable<string> Lines(string file)
        {
            return File.Exists(file)
                ? File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"))
                : Enumerable.Empty<string>();
        }

        public void Init(string resourcesPath)
        {
            _path = resourcesPath;
            _layouts.Clear();
            _records.Clear();
            _keyboards.Clear();
            foreach (string line in Lines(Path.Combine(resourcesPath, "records.def")))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                _records[parts[0]] = new RecordDefinition(parts[0], int.Parse(parts[1]));
            }
            foreach (string name in Lines(Path.Combine(resourcesPath, "keyboards.txt")))
                _keyboards[name] = new KeyboardDefinition(name);
            foreach (string file in Directory.GetFiles(resourcesPath, "*.layout"))
            {
                var controls = new List<LayoutControl>();
                foreach (string line in Lines(file))
                {
                    int textAt = line.IndexOf("text=", StringComparison.Ordinal);
                    string[] parts = (textAt >= 0 ? line.Substring(0, textAt) : line).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    controls.Add(new LayoutControl
                    {
                        Type = parts[0], Name = parts[1], Postback = parts.Contains("postback"),
                        Records = parts.Where(p => p.StartsWith("records=")).Select(p => p.Substring(8)).FirstOrDefault(),
                        Text = textAt >= 0 ? line.Substring(textAt + 5) : null
                    });
                }
                _layouts[Path.GetFileNameWithoutExtension(file)] = controls;
            }
        }

        internal List<LayoutControl> Layout(string formName)
        {
            List<LayoutControl> layout;
            if (!_layouts.TryGetValue(formName, out layout))
                throw new Exception("Layout " + formName + " non trovato in " + _path);
            return layout;
        }

        private int FilesChecksum()
        {
            var text = new StringBuilder();
            foreach (string file in Directory.GetFiles(_path).OrderBy(f => f, StringComparer.Ordinal))
                text.Append(Path.GetFileName(file)).Append(File.ReadAllText(file));
            return Checksum.Of(text.ToString());
        }

        /// <summary>Downloads the resource files to the terminal, reporting the percentage done.</summary>
        public void Download(Action<int> progress)
        {
            for (int percent = 25; percent <= 100; percent += 25)
                progress(percent);
        }

        public void GetChecksum(Action<int> callback)
        {
            int checksum = FilesChecksum();
            _terminal.ResourceChecksum = checksum;
            callback(checksum);
        }
    }
}
