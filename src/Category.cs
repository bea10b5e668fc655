/*
 * A single drop-down of site categories. Setting Data fills Body with each entry's name and
 * selects the first. Every selection change raises OnSelectedChanged with BrandChanged true and an
 * empty Url. Before the list opens, Body_DropDown widens it to fit the longest name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Velnefen.Search
{
    public class Category : UserControl
    {
        /// <summary>
        /// These are private backing events behind the public add/remove accessors below, so only
        /// this class can raise them.
        /// </summary>
        private event EventHandler FetchCompletedEvent;
        private event EventHandler FetchAllCompletedEvent;

        public event EventHandler OnFetchCompleted
        {
            add { this.FetchCompletedEvent += value; }
            remove { this.FetchCompletedEvent -= value; }
        }

        public event EventHandler OnFetchAllCompleted
        {
            add { this.FetchAllCompletedEvent += value; }
            remove { this.FetchAllCompletedEvent -= value; }
        }

        protected void FetchCompleted(List<Record> data)
        {
            if (FetchCompletedEvent != null) { FetchCompletedEvent(this, new SearchEventArgs() { DataSet = data }); }
        }

        protected void FetchAllCompleted(List<Record> data)
        {
            if (FetchAllCompletedEvent != null) { FetchAllCompletedEvent(this, new SearchEventArgs() { DataSet = data }); }
        }

        public delegate void SelectedChangedEventHandler(object sender, BrandCategoryChangedEventArg e);

        public event SelectedChangedEventHandler OnSelectedChanged;

        protected void SelectedChanged(BrandCategoryChangedEventArg e)
        {
            if (this.OnSelectedChanged != null)
            {
                this.OnSelectedChanged(this, e);
            }
        }

        public delegate void ProgressChangedEventHandler(object sender, int percentage);

        public event ProgressChangedEventHandler OnProgressChanged;

        protected void ProgressChanged(int percentage)
        {
            if (this.OnProgressChanged != null)
            {
                this.OnProgressChanged(this, percentage);
            }
        }

        /// <summary>
        /// Entries are indexed by Body's position, so the two must keep the same order, which
        /// Reload maintains.
        /// </summary>
        SiteCategories data = new SiteCategories();

        public Category()
        {
            InitializeComponent();
        }

        public bool isFixed
        {
            get
            {
                if (this.Body.SelectedIndex != -1 && this.data[Body.SelectedIndex] != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
        }

        public string SelectedBrand
        {
            get
            {
                return Body.SelectedItem as string;
            }
        }

        public SiteCategories Data { set { data = value; Reload(); } }

        /// <summary>
        /// Selecting index 0 fires Body_SelectedIndexChanged, so setting non-empty Data also
        /// announces a brand change.
        /// </summary>
        private void Reload()
        {
            Body.Items.Clear();

            foreach (SiteCategory item in data)
            {
                this.Body.Items.Add(item["name"]);
            }

            if (Body.Items.Count > 0)
            {
                Body.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// No URL is sent. Listeners learn only that the brand changed and read SelectedBrand to
        /// see which one.
        /// </summary>
        private void Body_SelectedIndexChanged(object sender, EventArgs e)
        {
            SiteCategory category = data[Body.SelectedIndex];


            this.SelectedChanged(new BrandCategoryChangedEventArg() { BrandChanged = true, Url = string.Empty });

        }

        /// <summary>
        /// Starts from the current DropDownWidth, so the list only grows. Each name is measured in
        /// the combo's font and padded by the scroll bar width when items exceed MaxDropDownItems.
        /// For example, current width 131, widest name 150 and bar 17 give 167.
        /// </summary>
        private void Body_DropDown(object sender, EventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            int width = combo.DropDownWidth;
            Graphics g = combo.CreateGraphics();
            Font font = combo.Font;
            int vertScrollBarWidth = (combo.Items.Count > combo.MaxDropDownItems) ? SystemInformation.VerticalScrollBarWidth : 0;

            foreach (string s in combo.Items)
            {
                SizeF newWidth = g.MeasureString(s, font);
                int newWidthInt = (int)newWidth.Width + vertScrollBarWidth;
                if (width < newWidthInt)
                {
                    // Update if new width is the widest seen so far
                    width = newWidthInt;
                }
            }
            // CreateGraphics returns a Graphics holding a native device context, so it is released
            // once measuring is done.
            g.Dispose();
            combo.DropDownWidth = width;
        }

        #region refact
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox Body;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Body fills the whole control and uses the DropDownList style, so only existing names can
        /// be picked.
        /// </summary>
        private void InitializeComponent()
        {
            this.Body = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // Body
            // 
            this.Body.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Body.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Body.Font = new System.Drawing.Font("MS UI Gothic", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Body.FormattingEnabled = true;
            this.Body.Location = new System.Drawing.Point(0, 0);
            this.Body.Name = "Body";
            this.Body.Size = new System.Drawing.Size(131, 21);
            this.Body.TabIndex = 13;
            this.Body.DropDown += new System.EventHandler(this.Body_DropDown);
            this.Body.SelectedIndexChanged += new System.EventHandler(this.Body_SelectedIndexChanged);
            // 
            // Category
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.Body);
            this.Name = "Category";
            this.Size = new System.Drawing.Size(131, 29);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
