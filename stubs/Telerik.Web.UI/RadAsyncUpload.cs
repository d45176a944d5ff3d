// Stands in for the Telerik RadAsyncUpload and RadProgressManager controls. The upload is a plain file input posted
// with the form (multipart): a postback carrying files under the control's name fills UploadedFiles, raises
// FileUploaded once per file and, when TargetFolder is set, saves each file there under its own name.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void FileUploadedEventHandler(object sender, FileUploadedEventArgs e);

    public class FileUploadedEventArgs : EventArgs
    {
        public FileUploadedEventArgs(UploadedFile file) { File = file; }
        public UploadedFile File { get; private set; }
    }

    /// <summary>A file posted to a RadAsyncUpload.</summary>
    public class UploadedFile
    {
        private readonly HttpPostedFile posted;

        internal UploadedFile(HttpPostedFile posted) { this.posted = posted; }

        public string FileName { get { return posted.FileName; } }
        public string ContentType { get { return posted.ContentType; } }

        public void SaveAs(string fileName) { SaveAs(fileName, true); }

        /// <summary>Writes the file; without overwrite an existing file is an IOException.</summary>
        public void SaveAs(string fileName, bool overwrite)
        {
            posted.InputStream.Position = 0;
            using (FileStream output = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                posted.InputStream.CopyTo(output);
        }
    }

    /// <summary>
    /// Renders a hidden field and a multiple file input, both named by the UniqueID (the hidden field makes every
    /// postback of the form reach LoadPostData, as the file parts are not form values), and turns the form multipart.
    /// </summary>
    public class RadAsyncUpload : WebControl, IPostBackDataHandler
    {
        private readonly List<UploadedFile> uploadedFiles = new List<UploadedFile>();

        public event FileUploadedEventHandler FileUploaded;

        /// <summary>A physical folder, or an app-relative one ("~/..."), where each posted file is saved.</summary>
        public string TargetFolder { get; set; }

        public List<UploadedFile> UploadedFiles { get { return uploadedFiles; } }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page.Form != null) Page.Form.Enctype = "multipart/form-data";
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "\" value=\"\" /><input type=\"file\" name=\"" + UniqueID + "\" multiple=\"multiple\" />");
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            HttpFileCollection files = Page.Request.Files;
            uploadedFiles.Clear();
            for (int i = 0; i < files.Count; i++)
                if (files.AllKeys[i] == postDataKey && !string.IsNullOrEmpty(files[i].FileName)) uploadedFiles.Add(new UploadedFile(files[i]));
            return uploadedFiles.Count > 0;
        }

        public void RaisePostDataChangedEvent()
        {
            foreach (UploadedFile file in uploadedFiles.ToArray())
            {
                if (FileUploaded != null) FileUploaded(this, new FileUploadedEventArgs(file));
                if (string.IsNullOrEmpty(TargetFolder)) continue;
                string folder = TargetFolder.StartsWith("~") ? Page.MapPath(TargetFolder) : TargetFolder;
                Directory.CreateDirectory(folder);
                file.SaveAs(Path.Combine(folder, Path.GetFileName(file.FileName)), true);
            }
        }
    }

    /// <summary>Uploads post with the form here, so there is no progress to report: it renders nothing.</summary>
    public class RadProgressManager : Control
    {
        protected override void Render(HtmlTextWriter writer) { }
    }
}
