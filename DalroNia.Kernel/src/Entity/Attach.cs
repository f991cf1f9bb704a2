/*
 * Stores one uploaded file under /uploads and records it in the Attach table. Save runs the steps
 * in order: PrepareAttach sets the size, name and type and builds the stored path, then SaveFile
 * writes the file. InsertRecord adds the row, reads back the new id and adds the size to the
 * uploader's daily total. UpdateStat then bumps counters in the AdminStat cookie when it exists.
 * The connection passed to the constructor is used throughout and is closed after the insert.
 */
using DalroNia.Kernel.Handlers;
using DalroNia.Provider;
using System.IO;
using System.Web;
using System;

namespace DalroNia.Kernel.Entity {
    public class Attach {
        private User _uploader;
        private int _attachId;
        private int _attachSize;
        private Connection _conn;

        public Attach(HttpPostedFile postedFile, Connection conn) {
            PostedFile = postedFile;
            _conn = conn;
        }

        ///<summary>上载附件的用户</summary>
        public User Uploader {
            get {
                if (_uploader == null)
                    _uploader = new User(_conn);
                return _uploader;
            }
            set { _uploader = value; }
        }
        ///<summary>上载附件的文件对象</summary>
        public HttpPostedFile PostedFile { get; set; }
        ///<summary>附件的ID</summary>
        public int AttachId => _attachId;
        ///<summary>附件的大小</summary>
        public int AttachSize => _attachSize;
        ///<summary>附件的类型</summary>
        public int AttachType { get; private set; }
        ///<summary>附件的名称</summary>
        public string AttachName { get; set; }
        ///<summary>附件的存储的路径</summary>
        public string AttachPath { get; private set; }
        ///<summary>附件存储于服务器上的文件夹</summary>
        public string AttachSaveAtRoot { get; private set; }

        /// <summary>
        /// 获取附件信息及类型
        /// </summary>
        /// <remarks>附件类型：1-图像、2-压缩包、3-swf文件、4-office文件、5-其它文件</remarks>
        /// <param name="conn">数据库连接对象</param>
        /// <returns>返回信息</returns>
        private string PrepareAttach(Connection conn) {
            // ContentLength is in bytes, and the kilobyte totals later divide it by 1024.
            _attachSize = PostedFile.ContentLength; //附件的大小
            var fileName = PostedFile.FileName;
            AttachName = Path.GetFileName(fileName);
            var extension = Path.GetExtension(fileName).ToLower();
            // The extension is lower-cased first, so ".JPG" is still type 1.
            switch (extension) {
                case ".gif":
                case ".png":
                case ".jpg":
                case ".bmp":
                case ".jpeg":
                case ".ico":
                    AttachType = 1;
                    break;
                case ".rar":
                case ".zip":
                case ".7z":
                    AttachType = 2;
                    break;
                case ".swf":
                    AttachType = 3;
                    break;
                case ".doc":
                case ".xls":
                case ".ppt":
                case ".docx":
                case ".xlsx":
                case ".pps":
                case ".ppsx":
                    AttachType = 4;
                    break;
                default:
                    AttachType = 5;
                    extension = ".attach"; //其它文件不以原扩展名存放，以免服务器执行
                    break;
            }
            // AttachName must already be set here, because save mode 4 names the folder after its
            // extension.
            AttachSaveAtRoot = CreateAttachFolder();
            // The path is the folder, the upload date as yyyyMMdd, a 32-digit hex Guid and the
            // extension. For an unlisted extension, the file ends in .attach.
            AttachPath += AttachSaveAtRoot + DateTime.Now.ToString("yyyyMMdd") + Guid.NewGuid().ToString("N") + extension;
            return string.Empty;
        }

        private void SaveFile() {
            // AttachPath is relative, so the file lands under /uploads, mapped to a physical path.
            PostedFile.SaveAs(Fetch.MapPath("/uploads/" + AttachPath));
        }

        /// <summary>
        /// 向数据库中插入附件的数据
        /// </summary>
        /// <param name="conn"></param>
        private void InsertRecord(Connection conn) {
            conn.ExecuteNonQuery("INSERT INTO [<@'@>Attach] (UID,Username,AttachName,AttachPath,AttachSize,AttachType) VALUES (" + Uploader.UID + ",'" +
                Text.SqlEncode(Uploader.Username)+
                "','" +
                Text.SqlEncode(AttachName)+
                "','" +
                Text.SqlEncode(AttachPath)+
                "'," +
                _attachSize + "," + AttachType + ")"); //保存至数据库
            // The new id is taken as the highest Id in the table after the insert.
            _attachId = (int)conn.ExecuteScalar("SELECT TOP 1 Id FROM [<@'@>Attach] ORDER BY Id DESC");
            // Integer division counts whole kilobytes, so a 1500-byte file adds 1 and a 900-byte
            // file adds 0.
            conn.ExecuteNonQuery("UPDATE [<@'@>Member] Set TodayUploadTotal=TodayUploadTotal+" + _attachSize / 1024 + " where UID=" + Uploader.UID);
            // InsertRecord closes the shared connection once its three statements have run.
            conn.Close();
        }

        /// <summary>
        /// 更新流量统计信息
        /// </summary>
        private void UpdateStat() {
            //更新流量统计信息
            var stat = CookieProvider.Get("AdminStat");
            // Without the cookie no statistics are kept, since the counters are not created here.
            if (stat != null) { //记录统计整数信息保存到cookie中
                var uploads = int.Parse(stat.Values["Uploads"]) + _attachSize / 1024; // 上传文件大小(K)
                stat.Values["Uploads"] = uploads.ToString();
                var uploadNum = int.Parse(stat.Values["UploadNum"]) + 1;
                stat.Values["UploadNum"] = uploadNum.ToString();
                // The cookie expires at the start of the next local day.
                stat.Expires = DateTime.Today.AddDays(1.0);
                CookieProvider.Save(stat);
            }
        }

        /// <summary>
        /// 保存附件
        /// </summary>
        /// <returns></returns>
        public string Save() {
            PrepareAttach(_conn);
            try {
                SaveFile(); //保存文件
            } catch {
                // A write failure is reported through UtilityHandler.Prompt.
                UtilityHandler.Prompt("您上传的文件有问题！");
            }
            InsertRecord(_conn); //数据库
            UpdateStat();
            return string.Empty;
        }

        public string CreateAttachFolder() {
            var now = DateTime.Now;
            var folder = "";
            // Mode 1 gives yyyy/MM/, 2 gives yyyyMM/ and 3 gives yyyyMMdd/. Mode 4 gives the
            // lower-cased extension, such as .zip/, and any other mode gives the configured
            // AttachSaveAt folder as it stands.
            switch (Settings.Attach.AttachSaveMode) {
                case 1:
                    folder = now.ToString("yyyy");
                    folder += "/" + now.ToString("MM") + "/";
                    break;
                case 2:
                    folder = now.ToString("yyyyMM") + "/";
                    break;
                case 3:
                    folder = now.ToString("yyyyMMdd") + "/";
                    break;
                case 4:
                    folder = Path.GetExtension(AttachName).ToLower() + "/";
                    break;
                default:
                    folder = Settings.Attach.AttachSaveAt;
                    break;
            }
            try {
                var physicalPath = Fetch.MapPath("/uploads/" + folder);
                // The folder is created only when it is missing. A failure closes the connection
                // and prompts.
                if (!Directory.Exists(physicalPath))
                    Directory.CreateDirectory(physicalPath);
            } catch {
                _conn.Close();
                UtilityHandler.Prompt("目录CheatedAtRoot创建出现问题！");
            }
            return folder;
        }
    }
}
