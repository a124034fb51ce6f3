using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Takes one resource out of another file, for adding or replacing a resource with it.
/// </summary>
public static class ResourceLoader2
{
    /// <summary>
    /// Opens the file and lets the user choose among its resources, only those of the type when
    /// one is given. A single candidate is taken without asking; null when there is none or the
    /// user cancels.
    /// </summary>
    public static ResourceEntry5 PickResource(IWin32Window owner, string path, ResourceId type)
    {
        ResourceDocument document = ResourceDocument.OpenDocument(path, LoadFlags.Default);
        List<ResourceEntry5> candidates = document.GetLiveEntries().Where(entry => type == null || type.Equals(entry.GetTypeId())).ToList();
        if (candidates.Count == 0)
        {
            MessageBox.Show(owner, LocalizedStrings.PickResourceNone(), Path.GetFileName(path), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }
        if (candidates.Count == 1)
        {
            return candidates[0];
        }
        using (PickForm form = new PickForm(Path.GetFileName(path), candidates))
        {
            return form.ShowDialog(owner) == DialogResult.OK ? form.GetSelectedEntry() : null;
        }
    }

    private sealed class PickForm : DialogFormBase
    {
        private readonly ListBox listBox = new ListBox();

        public PickForm(string title, List<ResourceEntry5> candidates) : base(title)
        {
            this.listBox.Height = 240;
            this.listBox.IntegralHeight = false;
            foreach (ResourceEntry5 entry in candidates)
            {
                this.listBox.Items.Add(new PickItem(entry));
            }
            this.listBox.SelectedIndex = 0;
            this.listBox.DoubleClick += (sender, e) => this.DialogResult = DialogResult.OK;
            this.AddRow(null, this.listBox);
        }

        public ResourceEntry5 GetSelectedEntry()
        {
            PickItem item = this.listBox.SelectedItem as PickItem;
            return item == null ? null : item.Entry;
        }
    }

    private sealed class PickItem
    {
        public readonly ResourceEntry5 Entry;

        public PickItem(ResourceEntry5 entry)
        {
            this.Entry = entry;
        }

        public override string ToString()
        {
            return ResourceNames.GetTypeName(this.Entry.GetTypeId()) + StringTable.Get(2071040393) + ResourceNames.FormatResourceId(this.Entry.GetResourceName(), this.Entry.GetLanguage());
        }
    }
}
