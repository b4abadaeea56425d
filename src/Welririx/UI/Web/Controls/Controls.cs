using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A one-line text box.
    /// </summary>
    public class EditBox : TextBox
    {
    }

    /// <summary>
    /// A multi-line text box for comments or HTML text.
    /// </summary>
    public class HTMLComments : TextBox
    {
        public HTMLComments()
        {
            TextMode = TextBoxMode.MultiLine;
        }
    }

    /// <summary>
    /// A check box of the application.
    /// </summary>
    public class CheckBox : System.Web.UI.WebControls.CheckBox
    {
    }

    /// <summary>
    /// The navigation bar at the top of an applet page.
    /// </summary>
    public class NavigationBar : WebControl
    {
    }

    /// <summary>
    /// A titled group of controls laid out in rows. Rows added in code are made again from view state on a post.
    /// </summary>
    public class GroupArea : Panel
    {
        private List<string> _rows = new List<string>();

        public string Title
        {
            get { return GroupingText; }
            set { GroupingText = value; }
        }

        /// <summary>
        /// The controls of the group, laid out a row each.
        /// </summary>
        public GroupArea PositionedControls
        {
            get { return this; }
        }

        public void AddControlRow(Control control)
        {
            _rows.Add(control.GetType().AssemblyQualifiedName + "|" + control.ID);
            AddRow(control);
        }

        private void AddRow(Control control)
        {
            Panel row = new Panel();
            Controls.Add(row);
            row.Controls.Add(control);
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), _rows.ToArray());
        }

        protected override void LoadViewState(object savedState)
        {
            Pair state = (Pair)savedState;
            base.LoadViewState(state.First);
            foreach (string row in (string[])state.Second)
            {
                string[] parts = row.Split('|');
                Control control = (Control)Activator.CreateInstance(Type.GetType(parts[0]));
                control.ID = parts[1];
                AddControlRow(control);
            }
        }
    }

    /// <summary>
    /// The state of a grid: its data, primary column and the rows the user selected.
    /// </summary>
    public class GridState
    {
        private List<GridRow> _selectedRows = new List<GridRow>();

        public DataView Data { get; set; }

        public string PrimaryColumn { get; set; }

        public List<GridRow> SelectedRows { get { return _selectedRows; } }

        /// <summary>
        /// A row of the grid whose cells are found by column name.
        /// </summary>
        public class GridRow
        {
            private DataRow _row;

            public GridRow(DataRow row)
            {
                _row = row;
            }

            public GridCell this[string column] { get { return new GridCell(_row[column]); } }

            public GridRow Cells { get { return this; } }
        }

        /// <summary>
        /// A cell of a grid row.
        /// </summary>
        public class GridCell
        {
            public GridCell(object value)
            {
                Value = value;
            }

            public object Value { get; private set; }
        }
    }
}
