// Stand-in for the Orderman SDK: forms and widgets drawn on the terminal. A form with a layout
// (GetResourceFormName) gets its controls in the base constructor, each one assigned to the
// form's field of the same name, before the derived constructor body runs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Resources;
using Image = ORDERMAN.OmanDRV.Hermes.Resources.Image;

namespace ORDERMAN.OmanDRV.Hermes.Forms
{
    public enum HorizontalAlignment { Left, Center, Right }

    public enum GestureType { Tap, DoubleTap, LongPress, ShortHold, Drag, ButtonPress, Navigate, SlideLeft, SlideRight, SlideUp, SlideDown }

    public enum ExpandCollapseMode { OneLevel, Deep, AUTOMATIC }

    public enum ScrollbarMode { Auto, Always, Never }

    public enum MessageBoxButtons { Ok, OkCancel }

    public enum MessageBoxCloseReason { Ok, Cancel }

    public delegate void MessageBoxClosedHandler(MessageBoxCloseReason reason, object state);

    public class GestureInfo
    {
        internal GestureInfo(GestureType type)
        {
            Type = type;
        }

        public GestureType Type { get; }
    }

    public class ListCellButtonClickEventArgs : EventArgs
    {
        internal ListCellButtonClickEventArgs(ListItem item) { Item = item; }
        public ListItem Item { get; }
    }

    public class ListCellGestureEventArgs : EventArgs
    {
        internal ListCellGestureEventArgs(ListItem item, int cell, GestureType type) { Item = item; CellIndex = cell; Gesture = new GestureInfo(type); }
        public ListItem Item { get; }
        public int CellIndex { get; }
        public GestureInfo Gesture { get; }
    }

    public class ListCellRegionGestureEventArgs : EventArgs
    {
        internal ListCellRegionGestureEventArgs(ListItem item, int cell, int region, GestureType type) { Item = item; CellIndex = cell; Region = region; Gesture = new GestureInfo(type); }
        public ListItem Item { get; }
        public int CellIndex { get; }
        public int Region { get; }
        public GestureInfo Gesture { get; }
    }

    public class ListCellRegionClickEventArgs : EventArgs
    {
        internal ListCellRegionClickEventArgs(ListItem item, int region) { Item = item; Region = region; }
        public ListItem Item { get; }
        public int Region { get; }
    }

    public class ButtonGestureEventArgs : EventArgs
    {
        internal ButtonGestureEventArgs(GestureType type) { GestureType = type; }
        public GestureType GestureType { get; }
    }

    public class Control
    {
        internal readonly List<Control> Children = new List<Control>();

        internal Control(Control parent)
        {
            Parent = parent;
            if (parent != null)
            {
                lock (parent.Children)
                    parent.Children.Add(this);
            }
        }

        public Control Parent { get; }
        public string Name { get; internal set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        internal virtual bool IsShown => true;

        internal IEnumerable<Control> AllControls()
        {
            Control[] children;
            lock (Children)
                children = Children.ToArray();
            foreach (Control child in children)
            {
                yield return child;
                foreach (Control grandChild in child.AllControls())
                    yield return grandChild;
            }
        }

        internal virtual void Describe(StringBuilder text, HermesData data)
        {
        }
    }

    public class Form : Control
    {
        private static readonly Dictionary<string, Type> WidgetTypes = new[]
        {
            typeof(Button), typeof(Label), typeof(Textbox), typeof(Keyboard), typeof(List), typeof(PaintTouch), typeof(ProgressBar), typeof(Fax), typeof(Panel)
        }.ToDictionary(t => t.Name);

        private bool _loaded;
        private bool _visible;

        public Form(IHermesDevice device)
            : base(null)
        {
            Device = device;
            string layout = GetResourceFormName();
            Name = layout ?? GetType().Name;
            Terminal.Add(this);
            if (layout != null)
                Bind(layout);
        }

        internal SimulatedTerminal Terminal => (SimulatedTerminal)Device;

        public IHermesDevice Device { get; }
        public string Theme { get; set; }
        internal bool IsVisible => _visible;

        public event EventHandler Shown;
        public event EventHandler Hidden;
        public event EventHandler PostbackComplete;

        protected virtual void OnLoad()
        {
        }

        /// <summary>The layout of the form; null for a form without one.</summary>
        protected virtual string GetResourceFormName()
        {
            return null;
        }

        /// <summary>Creates the layout's controls and assigns each to the form's field of its name.</summary>
        private void Bind(string layout)
        {
            foreach (LayoutControl spec in Device.Resources.Layout(layout))
            {
                var widget = (Widget)Activator.CreateInstance(WidgetTypes[spec.Type], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this }, null);
                widget.Name = spec.Name;
                widget.Postback = spec.Postback;
                if (spec.Text != null && widget is TextWidgetBase)
                    ((TextWidgetBase)widget).Text = spec.Text;
                if (spec.Records != null && widget is List)
                    ((List)widget).Group.Definition = Device.Resources.RecordDefinitions[spec.Records];
                for (Type type = GetType(); type != typeof(Form); type = type.BaseType)
                {
                    FieldInfo field = type.GetField(spec.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    if (field != null && field.FieldType.IsInstanceOfType(widget))
                    {
                        field.SetValue(this, widget);
                        break;
                    }
                }
            }
        }

        public void Show()
        {
            if (!_loaded)
            {
                _loaded = true;
                OnLoad();
            }
            if (_visible)
                return;
            _visible = true;
            Terminal.ToFront(this);
            Shown?.Invoke(this, EventArgs.Empty);
        }

        public void Hide()
        {
            if (!_visible)
                return;
            _visible = false;
            Hidden?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            _visible = false;
            Terminal.Remove(this);
        }

        public void BringToFront()
        {
            Terminal.ToFront(this);
        }

        /// <summary>The terminal sends back what was typed or drawn.</summary>
        public void DoPostback()
        {
            PostbackComplete?.Invoke(this, EventArgs.Empty);
        }
    }

    public class PopupForm : Form
    {
        public PopupForm(IHermesDevice device)
            : base(device)
        {
        }
    }

    public class Widget : Control
    {
        internal Widget(Control parent)
            : base(parent)
        {
        }

        public bool Visible { get; set; } = true;
        public object Tag { get; set; }
        internal bool Postback { get; set; }

        internal override bool IsShown => Visible && (Parent == null || Parent.IsShown);

        internal Form Form
        {
            get
            {
                Control control = this;
                while (control.Parent != null)
                    control = control.Parent;
                return control as Form;
            }
        }
    }

    public class TextWidgetBase : Widget
    {
        private int _textId;

        internal TextWidgetBase(Control parent)
            : base(parent)
        {
        }

        public string Text { get; set; }

        public int TextId
        {
            set
            {
                _textId = value;
                Text = null;
            }
        }

        internal string Shown(HermesData data) => Text ?? data.Text(_textId) ?? "";

        internal override void Describe(StringBuilder text, HermesData data)
        {
            if (Name != null || Shown(data).Length > 0)
                text.AppendLine("  " + Name + ": " + Shown(data).Replace("\r\n", " / ").Replace("\n", " / "));
        }
    }

    public class Button : TextWidgetBase
    {
        public Button(Control parent)
            : base(parent)
        {
        }

        public event EventHandler Click;
        public event EventHandler<ButtonGestureEventArgs> Gesture;

        public Image Icon { set; internal get; }
        public bool Enabled { set; internal get; } = true;
        public string Style { set; internal get; }

        internal override void Describe(StringBuilder text, HermesData data)
        {
            if (Name == null && Shown(data).Length == 0 && Icon != null)
                text.AppendLine("  [img" + Icon.Id + "]");
            else if (!Enabled)
                text.AppendLine("  " + Name + ": " + Shown(data) + " (disabled)");
            else
                base.Describe(text, data);
        }

        internal void Press()
        {
            if (!Enabled)
                throw new InvalidOperationException("button " + Name + " is disabled");
            Click?.Invoke(this, EventArgs.Empty);
            if (Postback)
                Form.DoPostback();
        }

        internal void OnGesture(GestureType type)
        {
            Gesture?.Invoke(this, new ButtonGestureEventArgs(type));
        }
    }

    public class Label : TextWidgetBase
    {
        public Label(Control parent)
            : base(parent)
        {
        }

        public HorizontalAlignment TextAlignment { set; internal get; }
        public string Style { set; internal get; }
    }

    public class Textbox : Widget
    {
        public Textbox(Control parent)
            : base(parent)
        {
        }

        public string Text { get; set; } = "";

        public void SetFocus()
        {
        }

        internal override void Describe(StringBuilder text, HermesData data)
        {
            if (Name != null)
                text.AppendLine("  " + Name + ": [" + Text + "]");
        }
    }

    public class KeyboardLayer
    {
        public bool Enabled { set; internal get; } = true;
    }

    public class KeyboardLayers
    {
        private readonly Dictionary<string, KeyboardLayer> _layers = new Dictionary<string, KeyboardLayer>();

        public KeyboardLayer this[string name]
        {
            get
            {
                if (!_layers.ContainsKey(name))
                    _layers[name] = new KeyboardLayer();
                return _layers[name];
            }
        }
    }

    public class Keyboard : Widget
    {
        internal Keyboard(Control parent)
            : base(parent)
        {
        }

        public KeyboardDefinition Definition { get; set; }
        public KeyboardLayers Layers { get; } = new KeyboardLayers();

        internal override void Describe(StringBuilder text, HermesData data)
        {
            text.AppendLine("  " + Name + ": keyboard " + Definition?.Name);
        }
    }

    public class PaintTouch : Widget
    {
        internal PaintTouch(Control parent)
            : base(parent)
        {
        }

        public void Clear()
        {
        }

        public void DrawImage(Image image, int x, int y, int width, int height)
        {
        }
    }

    public class ProgressBar : Widget
    {
        public ProgressBar(Control parent)
            : base(parent)
        {
        }

        public int Value { set; internal get; }

        internal override void Describe(StringBuilder text, HermesData data)
        {
            text.AppendLine("  progress: " + Value + "%");
        }
    }

    /// <summary>The pad the waiter draws on.</summary>
    public class Fax : Widget
    {
        private Bitmap _drawing;

        internal Fax(Control parent)
            : base(parent)
        {
        }

        public void Clear()
        {
            _drawing = null;
        }

        /// <summary>What was drawn, or null.</summary>
        public Bitmap GetFaxBitmap() => _drawing;

        internal void Draw()
        {
            var bitmap = new Bitmap(120, 60);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawLine(Pens.Black, 5, 5, 110, 50);
                graphics.DrawEllipse(Pens.Black, 30, 10, 40, 30);
            }
            _drawing = bitmap;
        }

        internal override void Describe(StringBuilder text, HermesData data)
        {
            text.AppendLine("  " + Name + ": " + (_drawing == null ? "(vuoto)" : "(disegno)"));
        }
    }

    public class Panel : Widget
    {
        public Panel(Control parent)
            : base(parent)
        {
        }
    }

    public class List : Widget
    {
        public List(Control parent)
            : base(parent)
        {
        }

        public Widget TitleWidget { get; set; }
        public ScrollbarMode ScrollbarMode { get; set; }
        public string Style { get; set; }
        public ListGroup Group { get; } = new ListGroup();

        public event EventHandler<ListCellButtonClickEventArgs> CellButtonClick;
        public event EventHandler<ListCellGestureEventArgs> CellGesture;
        public event EventHandler<ListCellRegionGestureEventArgs> CellRegionGesture;
        public event EventHandler<ListCellRegionClickEventArgs> CellRegionClick;

        internal void OnButtonClick(ListItem item) => CellButtonClick?.Invoke(this, new ListCellButtonClickEventArgs(item));

        internal void OnRegionClick(ListItem item, int region) => CellRegionClick?.Invoke(this, new ListCellRegionClickEventArgs(item, region));

        internal void OnGesture(ListItem item, int cell, int region, GestureType type)
        {
            if (region >= 0)
                CellRegionGesture?.Invoke(this, new ListCellRegionGestureEventArgs(item, cell, region, type));
            else
                CellGesture?.Invoke(this, new ListCellGestureEventArgs(item, cell, type));
        }

        /// <summary>The items of every level, depth first.</summary>
        internal IEnumerable<ListItem> AllItems(ListGroup group = null)
        {
            foreach (ListItem item in group ?? Group)
            {
                yield return item;
                foreach (ListItem child in AllItems(item.ChildGroup))
                    yield return child;
            }
        }

        internal override void Describe(StringBuilder text, HermesData data)
        {
            text.AppendLine("  " + (Name ?? "list") + ":");
            Describe(text, data, Group, "    ");
        }

        private static void Describe(StringBuilder text, HermesData data, ListGroup group, string indent)
        {
            foreach (ListItem item in group)
            {
                text.AppendLine(indent + (item.TemplateName != null && item.TemplateName.Contains("Marked") ? "> " : "- ") + item.Cells.Shown(data));
                Describe(text, data, item.ChildGroup, indent + "    ");
            }
        }
    }

    public class ListItem
    {
        public ListItem(RecordDefinition definition)
        {
            Cells = new RecordCells(definition);
        }

        public RecordCells Cells { get; }
        public object Tag { get; set; }
        public string TemplateName { get; set; } = "Default";
        public ListGroup ChildGroup { get; } = new ListGroup();
        public ListGroup Group { get; internal set; }

        public void EnsureVisible()
        {
        }

        public void FirstVisibleItem()
        {
        }

        public void Expand(ExpandCollapseMode mode)
        {
        }
    }

    /// <summary>The terminal's own message box.</summary>
    public static class MessageBox
    {
        public static void Show(IHermesDevice device, string text, MessageBoxButtons buttons, object state, MessageBoxClosedHandler closed)
        {
            var box = new SdkMessageBox(device);
            new Label(box) { Name = "lblText", Text = text };
            var ok = new Button(box) { Name = "Ok", Text = "Ok" };
            ok.Click += (s, e) => box.Close(MessageBoxCloseReason.Ok, state, closed);
            if (buttons == MessageBoxButtons.OkCancel)
            {
                var cancel = new Button(box) { Name = "Cancel", Text = "Cancel" };
                cancel.Click += (s, e) => box.Close(MessageBoxCloseReason.Cancel, state, closed);
            }
            box.Show();
            device.Transmit();
        }

        private class SdkMessageBox : Form
        {
            public SdkMessageBox(IHermesDevice device)
                : base(device)
            {
                Name = "MessageBox";
            }

            public void Close(MessageBoxCloseReason reason, object state, MessageBoxClosedHandler closed)
            {
                Hide();
                Destroy();
                closed?.Invoke(reason, state);
            }
        }
    }
}
