/*
 * Extension helpers for the Hermes widgets used by the forms: building and cloning widgets,
 * mapping enums to display or print strings, and tracking one selected row per list. Selection
 * lives only in each row's template name, which switches between a default and a marked template,
 * each with an "old" variant. The Mark methods write that state and the GetSelected methods read
 * it back from the top-level rows. The Set helpers assign a property only when the new value
 * differs from the current one.
 */
using ORDERMAN.OmanDRV.Hermes.Data;
using ORDERMAN.OmanDRV.Hermes.Forms;
using ORDERMAN.OmanDRV.Hermes.Resources;
using System;
using Garverio.LaserSol.Metadata;
using Garverio.LaserSol.Properties;

namespace Garverio.LaserSol
{
    public static class ExtensionMethods
    {
        #region Methods

        /// <summary>
        /// Crea una label
        /// </summary>
        public static ORDERMAN.OmanDRV.Hermes.Forms.Label CreateLabel(this ORDERMAN.OmanDRV.Hermes.Forms.Form form,
                                                                      int left, int top, int width, int height,
                                                                      string text,
                                                                      ORDERMAN.OmanDRV.Hermes.Forms.HorizontalAlignment alignment,
                                                                      params string[] style)
        {
            var widget = new ORDERMAN.OmanDRV.Hermes.Forms.Label(form);
            widget.Left = left;
            widget.Top = top;
            widget.Width = width;
            widget.Height = height;
            widget.TextAlignment = alignment;
            widget.Text = text;
            // The style is applied only when exactly one string is passed: a call with no style
            // names, or with two, leaves the label's own style untouched.
            if (style != null && style.Length == 1)
            {
                widget.Style = style[0];
            }

            return widget;
        }

        /// <summary>
        /// Clona la list
        /// </summary>
        public static ORDERMAN.OmanDRV.Hermes.Forms.List Clone(this ORDERMAN.OmanDRV.Hermes.Forms.List list)
        {
            // The copy is created under the same parent and shares the position, size, title
            // widget, scrollbar mode and style of the source. Only the group definition is
            // assigned to the new group; no rows are added.
            var listClone = new ORDERMAN.OmanDRV.Hermes.Forms.List(list.Parent)
            {
                Top = list.Top,
                Left = list.Left,
                Height = list.Height,
                Width = list.Width,
                TitleWidget = list.TitleWidget,
                ScrollbarMode = list.ScrollbarMode,
                Style = list.Style,
                Group = { Definition = list.Group.Definition }
            };
            return listClone;
        }

        /// <summary>
        /// Steps the row width through a cycle: at max it wraps back to min, otherwise it grows by
        /// one. With min 1 and max 3, repeated calls give 1, 2, 3, 1.
        /// </summary>
        public static void SwitchItemsPerRow(this ORDERMAN.OmanDRV.Hermes.Data.ListGroup listGroup, int min, int max)
        {
            if (listGroup.ItemsPerRow == max)
            {
                listGroup.ItemsPerRow = min;
            }
            else
            {
                listGroup.ItemsPerRow++;
            }
        }

        /// <summary>
        /// Maps each table-map function to its localized resource text. Any value not listed
        /// throws, so a new enum member needs a case here.
        /// </summary>
        public static string GetDescription(this TablesMapFunction item)
        {
            switch (item)
            {
                case TablesMapFunction.FreeTable:
                    return ResourcesData.TXT_TABLEFUNCTION_FREETABLE;
                case TablesMapFunction.MoveTable:
                    return ResourcesData.TXT_TABLEFUNCTION_MOVETABLE;
                case TablesMapFunction.SendFax:
                    return ResourcesData.TXT_TABLEFUNCTION_SENDFAX;
                case TablesMapFunction.LinkTables:
                    return ResourcesData.TXT_TABLEFUNCTION_LINKTABLES;
                case TablesMapFunction.UnlinkTables:
                    return ResourcesData.TXT_TABLEFUNCTION_UNLINKTABLES;
                default:
                    throw new Exception(string.Format("unknown MenuTablesItem {0}", item));
            }
        }

        /// <summary>
        /// Same pattern for message box types: a localized caption per type, and an exception for
        /// any other value.
        /// </summary>
        public static string GetDescription(this CustomMessageBoxType type)
        {
            switch (type)
            {
                case CustomMessageBoxType.Error:
                    return ResourcesData.TXT_ERROR;
                case CustomMessageBoxType.Info:
                    return ResourcesData.TXT_INFO;
                case CustomMessageBoxType.Ok:
                    return ResourcesData.TXT_OK;
                case CustomMessageBoxType.Question:
                    return ResourcesData.TXT_QUESTION;
                case CustomMessageBoxType.Warning:
                    return ResourcesData.TXT_WARNING;
                default:
                    throw new Exception(string.Format("unknown custom message box type {0}", type));
            }
        }

        /// <summary>
        /// Returns the Tag of the first top-level row whose template is the marked one, cast to
        /// Waiter. If that row's Tag is not a Waiter, the result is null and no further rows are
        /// searched. Child rows and the old marked template are not checked.
        /// </summary>
        public static Waiter GetSelectedWaiter(this ORDERMAN.OmanDRV.Hermes.Forms.List list)
        {
            foreach (ListItem item in list.Group)
            {
                if (item.TemplateName == AppDefinitions.TPL_MARKED)
                {
                    return item.Tag as Waiter;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as GetSelectedWaiter, returning the marked row's Tag as a Table.
        /// </summary>
        public static Table GetSelectedTable(this ORDERMAN.OmanDRV.Hermes.Forms.List list)
        {
            foreach (ListItem item in list.Group)
            {
                if (item.TemplateName == AppDefinitions.TPL_MARKED)
                {
                    return item.Tag as Table;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the typed getters, this also accepts the old marked template, and it returns the
        /// row itself rather than its Tag; only top-level rows are searched.
        /// </summary>
        public static ListItem GetSelectedItem(this ORDERMAN.OmanDRV.Hermes.Forms.List list)
        {
            foreach (ListItem item in list.Group)
            {
                var templateName = item.TemplateName;
                if (templateName == AppDefinitions.TPL_MARKED || templateName == AppDefinitions.TPL_MARKED_OLD)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search again, with the Tag taken as a Destination.
        /// </summary>
        public static Destination GetSelectedDestination(this ORDERMAN.OmanDRV.Hermes.Forms.List list)
        {
            foreach (ListItem item in list.Group)
            {
                if (item.TemplateName == AppDefinitions.TPL_MARKED)
                {
                    return item.Tag as Destination;
                }
            }

            return null;
        }

        /// <summary>
        /// Marks the last top-level row through the recursive Mark, which also clears a mark on any
        /// other row at any depth, then scrolls the row into view. An empty list is left as is.
        /// </summary>
        public static void SelectLastItem(this ORDERMAN.OmanDRV.Hermes.Forms.List list)
        {
            if (list.Group.Count == 0) return;

            var newItem = list.Group[list.Group.Count - 1];
            Mark(list, newItem);
            newItem.EnsureVisible();
        }

        public static void SelectLastItem(this ORDERMAN.OmanDRV.Hermes.Forms.List list, bool childItem)
        {
            if (list.Group.Count == 0) return;

            var lastItem = list.Group[list.Group.Count - 1];

            // When the last row has children, the mark and the scrolling go to its last child
            // instead; the child is scrolled into view before it is marked.
            if (lastItem.ChildGroup.Count == 0)
            {
                Mark(list, lastItem);
                lastItem.EnsureVisible();
            }
            else
            {
                var lastChildItem = lastItem.ChildGroup[lastItem.ChildGroup.Count - 1];
                lastChildItem.EnsureVisible();

                Mark(list, lastChildItem);
            }
        }

        #endregion

        public static void SetVisible(this Widget widget, bool visible)
        {
            if (widget.Visible != visible)
            {
                widget.Visible = visible;
            }
        }

        /// <summary>
        /// An int argument is taken as a text resource id. Anything else is cast to string, which
        /// throws for other types, and cut to its first 200 characters, so a 250-character string
        /// shows characters 0 to 199.
        /// </summary>
        public static void SetText(this TextWidgetBase widget, object textOrId)
        {
            if (textOrId is int)
            {
                widget.TextId = (int)textOrId;
            }
            else
            {
                var text = (string)textOrId;
                text = text.Substring(0, Math.Min(text.Length, 200));
                widget.Text = text;
            }
        }

        /// <summary>
        /// The comparison calls Equals on the current value. A null current value therefore always
        /// takes the new one, and a new value equal to the current one is not written again.
        /// </summary>
        public static void SetValue(this RecordCell cell, object value)
        {
            if (cell.Value != null)
            {
                if (!cell.Value.Equals(value))
                {
                    cell.Value = value;
                }
            }
            else
            {
                cell.Value = value;
            }
        }

        /// <summary>
        /// Height needed to show every row, capped at max. For example, 10 rows of 25 give 250
        /// under a max of 420, while 20 rows give 500 and are capped to 420.
        /// </summary>
        public static int GetHeightByRows(this ORDERMAN.OmanDRV.Hermes.Forms.List list, int max, int rowHeight)
        {
            return Math.Min(max, list.Group.Count * rowHeight);
        }

        public static void SetTemplate(this ListItem item, string templateName)
        {
            if (!item.TemplateName.Equals(templateName))
            {
                item.TemplateName = templateName;
            }
        }

        public static void SetTheme(this ORDERMAN.OmanDRV.Hermes.Forms.Form form, Theme theme)
        {
            // The theme enum is first turned into its description string, because the form's Theme
            // property holds that string and is compared against it.
            var themeDescription = AppStatic.GetThemeDescription(theme);
            if (form.Theme != themeDescription)
            {
                form.Theme = themeDescription;
            }
        }

        public static void SetDefinition(this ORDERMAN.OmanDRV.Hermes.Forms.Keyboard keyboard, KeyboardDefinition keyboardDefinition)
        {
            if (keyboard.Definition != keyboardDefinition)
            {
                keyboard.Definition = keyboardDefinition;
            }
        }

        /// <summary>
        /// Localized display text for each print document type; any other value throws.
        /// </summary>
        public static string GetDescription(this PrintDocumentType printDocumentType)
        {
            switch (printDocumentType)
            {
                case PrintDocumentType.Ricevuta:
                    return ResourcesData.TXT_PRINTDOCUMENTTYPE_RF;
                case PrintDocumentType.Preconto:
                    return ResourcesData.TXT_PRINTDOCUMENTTYPE_PC;
                case PrintDocumentType.Proforma:
                    return ResourcesData.TXT_PRINTDOCUMENTTYPE_PR;
                case PrintDocumentType.Scontrino:
                    return ResourcesData.TXT_PRINTDOCUMENTTYPE_SC;
                case PrintDocumentType.PrecontoBT:
                    return ResourcesData.TXT_PRINTDOCUMENTTYPE_PC_BT;
                case PrintDocumentType.ProformaBT:
                    return ResourcesData.TXT_PRINTDOCUMENTTYPE_PR_BT;
                case PrintDocumentType.ScontrinoAndPrecontoBT:
                    return ResourcesData.TXT_PRINTDOCUMENTTYPE_SC_AND_PR_BT;
                default:
                    throw new Exception(string.Format("unknown PrintDocumentType {0}", printDocumentType));
            }
        }

        /// <summary>
        /// Covers the same cases as GetDescription, but returns AppDefinitions print-type constants
        /// instead of localized text. Add any new member to both switches, since each throws on a
        /// value it lacks.
        /// </summary>
        public static string GetOleDocumentDescription(this PrintDocumentType printDocumentType)
        {
            switch (printDocumentType)
            {
                case PrintDocumentType.Ricevuta:
                    return AppDefinitions.PRINT_TYPE_RF;
                case PrintDocumentType.Preconto:
                    return AppDefinitions.PRINT_TYPE_PC;
                case PrintDocumentType.Proforma:
                    return AppDefinitions.PRINT_TYPE_PR;
                case PrintDocumentType.Scontrino:
                    return AppDefinitions.PRINT_TYPE_SC;
                case PrintDocumentType.PrecontoBT:
                    return AppDefinitions.PRINT_TYPE_PC_BT;
                case PrintDocumentType.ProformaBT:
                    return AppDefinitions.PRINT_TYPE_PR_BT;
                case PrintDocumentType.ScontrinoAndPrecontoBT:
                    return AppDefinitions.PRINT_TYPE_SC_AND_PC_BT;
                default:
                    throw new Exception(string.Format("unknown PrintDocumentType {0}", printDocumentType));
            }
        }

        /// <summary>
        /// Each of the four named layers is enabled exactly when every bit of its flag is set in
        /// inputMode, and disabled otherwise. One call therefore fully replaces the layer set left
        /// by an earlier call.
        /// </summary>
        public static void EnableLayout(this ORDERMAN.OmanDRV.Hermes.Forms.Keyboard keyboard, KeyboardMode inputMode)
        {
            keyboard.Layers["alphaUpp"].Enabled = (inputMode & KeyboardMode.AlphaUpper) == KeyboardMode.AlphaUpper;
            keyboard.Layers["alphaLow"].Enabled = (inputMode & KeyboardMode.AlphaLower) == KeyboardMode.AlphaLower;
            keyboard.Layers["numeric"].Enabled = (inputMode & KeyboardMode.Numeric) == KeyboardMode.Numeric;
            keyboard.Layers["specChar"].Enabled = (inputMode & KeyboardMode.SpecialChar) == KeyboardMode.SpecialChar;
        }

        /// <summary>
        /// Marks this row and unmarks the others in the row's own group, without going into child
        /// groups. A row is marked only if it has a default template, and it keeps its old or
        /// current variant; rows with any other template are left alone.
        /// </summary>
        public static void Mark(this ListItem listItem)
        {
            foreach (ListItem item in listItem.Group)
            {
                if (item == listItem)
                {
                    if (item.TemplateName == AppDefinitions.TPL_DEFAULT)
                    {
                        item.TemplateName = AppDefinitions.TPL_MARKED;
                    }
                    else if (item.TemplateName == AppDefinitions.TPL_DEFAULT_OLD)
                    {
                        item.TemplateName = AppDefinitions.TPL_MARKED_OLD;
                    }
                }
                else if (item.TemplateName == AppDefinitions.TPL_MARKED)
                {
                    item.TemplateName = AppDefinitions.TPL_DEFAULT;
                }
                else if (item.TemplateName == AppDefinitions.TPL_MARKED_OLD)
                {
                    item.TemplateName = AppDefinitions.TPL_DEFAULT_OLD;
                }
            }
        }

        /// <summary>
        /// Delegates to the recursive group walk, so marked rows at any depth are cleared.
        /// </summary>
        public static void Mark(this ORDERMAN.OmanDRV.Hermes.Forms.List list, ListItem listItem)
        {
            Mark(list.Group, listItem);
        }

        /// <summary>
        /// Passing null to the walk matches no row, so every marked row at any depth goes back to
        /// its matching default template.
        /// </summary>
        public static void UnMarkAll(this ORDERMAN.OmanDRV.Hermes.Forms.List list)
        {
            Mark(list.Group, null);
        }

        /// <summary>
        /// Depth-first walk: child groups are handled before the row itself, and each row is
        /// compared with the target by reference. The target is marked only if it has a default
        /// template. Every other marked row, in either variant, is reset to the matching default,
        /// so afterwards only the target, if found, can carry a mark.
        /// </summary>
        static void Mark(ListGroup group, ListItem listItem)
        {
            foreach (ListItem item in group)
            {
                if (item.ChildGroup.Count > 0)
                {
                    Mark(item.ChildGroup, listItem);
                }

                if (listItem != null && item == listItem)
                {
                    if (item.TemplateName == AppDefinitions.TPL_DEFAULT)
                    {
                        item.TemplateName = AppDefinitions.TPL_MARKED;
                    }
                    else if (item.TemplateName == AppDefinitions.TPL_DEFAULT_OLD)
                    {
                        item.TemplateName = AppDefinitions.TPL_MARKED_OLD;
                    }
                }
                else if (item.TemplateName == AppDefinitions.TPL_MARKED)
                {
                    item.TemplateName = AppDefinitions.TPL_DEFAULT;
                }
                else if (item.TemplateName == AppDefinitions.TPL_MARKED_OLD)
                {
                    item.TemplateName = AppDefinitions.TPL_DEFAULT_OLD;
                }
            }
        }
    }
}
