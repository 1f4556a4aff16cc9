// Stand-in for the Orderman SDK: records, record sets and the groups of list items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Resources;

namespace ORDERMAN.OmanDRV.Hermes.Data
{
    public class RecordDataDefinition
    {
        internal RecordDataDefinition(string name, int cells)
        {
            Name = name;
            CellCount = cells;
        }

        internal string Name { get; }
        internal int CellCount { get; }

        /// <summary>Two cells: the string id and its text.</summary>
        public static RecordDataDefinition CreateStringTable()
        {
            return new RecordDataDefinition("STRING_TABLE", 2);
        }
    }

    /// <summary>A record definition of the layouts (records.def).</summary>
    public class RecordDefinition : RecordDataDefinition
    {
        internal RecordDefinition(string name, int cells)
            : base(name, cells)
        {
        }
    }

    public class RecordCell
    {
        public object Value { get; set; }

        public override string ToString() => Value == null ? "" : Value.ToString();

        /// <summary>The text the terminal shows: string ids through the string table, no images.</summary>
        internal string Shown(HermesData data)
        {
            if (Value is int)
                return data.Text((int)Value) ?? Value.ToString();
            return Value is Image ? "[img" + ((Image)Value).Id + "]" : ToString();
        }
    }

    /// <summary>Cells by index; a cell is there as soon as it is asked for.</summary>
    public class RecordCells
    {
        private readonly List<RecordCell> _cells = new List<RecordCell>();

        internal RecordCells(RecordDataDefinition definition)
        {
            for (int i = 0; definition != null && i < definition.CellCount; i++)
                _cells.Add(new RecordCell());
        }

        public RecordCell this[int index]
        {
            get
            {
                lock (_cells)
                {
                    while (_cells.Count <= index)
                        _cells.Add(new RecordCell());
                    return _cells[index];
                }
            }
        }

        internal int Count => _cells.Count;

        internal string Shown(HermesData data)
        {
            return string.Join(" | ", _cells.Select(c => c.Shown(data)).Where(t => t.Trim().Length > 0));
        }
    }

    public class Record
    {
        public Record(RecordDataDefinition definition)
        {
            Definition = definition;
            Cells = new RecordCells(definition);
        }

        internal RecordDataDefinition Definition { get; }
        public RecordCells Cells { get; }
        public object Tag { get; set; }
        public string TemplateName { get; set; } = "Default";

        internal string Text()
        {
            var values = new List<string>();
            for (int i = 0; i < Cells.Count; i++)
                values.Add(Cells[i].Value is Image ? "img" + ((Image)Cells[i].Value).Id : Cells[i].ToString());
            return TemplateName + "=" + string.Join(",", values);
        }
    }

    public class RecordSet : IEnumerable<Record>
    {
        private readonly List<Record> _records = new List<Record>();

        public RecordSet(int id, RecordDataDefinition definition, string name)
        {
            Definition = definition;
            Name = name;
        }

        public RecordDataDefinition Definition { get; }
        public string Name { get; }

        public void Add(Record record) => _records.Add(record);

        public IEnumerator<Record> GetEnumerator() => _records.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The items of one level of a list.</summary>
    public class ListGroup : IEnumerable<ListItem>
    {
        private readonly List<ListItem> _items = new List<ListItem>();

        internal ListGroup()
        {
        }

        public RecordDefinition Definition { get; set; }
        public int ItemsPerRow { get; set; } = 1;
        public int Count => _items.Count;
        public ListItem this[int index] => _items[index];

        /// <summary>One item per record, with the record's cell values, Tag and template.</summary>
        public void Append(RecordSet recordSet)
        {
            if (Definition == null)
                Definition = recordSet.Definition as RecordDefinition;
            foreach (Record record in recordSet)
            {
                var item = new ListItem(recordSet.Definition as RecordDefinition) { Tag = record.Tag, TemplateName = record.TemplateName };
                for (int i = 0; i < record.Cells.Count; i++)
                    item.Cells[i].Value = record.Cells[i].Value;
                Add(item);
            }
        }

        public void Add(ListItem item)
        {
            item.Group = this;
            _items.Add(item);
        }

        public void Remove(ListItem item)
        {
            if (_items.Remove(item))
                item.Group = null;
        }

        public void RemoveAt(int index) => Remove(_items[index]);

        public void Clear()
        {
            foreach (ListItem item in _items)
                item.Group = null;
            _items.Clear();
        }

        public IEnumerator<ListItem> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
