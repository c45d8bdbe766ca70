
/*
 * Plain data holders for the database cleaning step. AppFile holds a file's name, path, file type
 * and clean type; IgnoreApp holds an identifier, path, file type and ignore type. Neither
 * constructor sets Filepath, so it stays null until assigned.
 */
namespace ZALRELIN.Device.IOS
{
    #region 清理数据库优化处理相关信息
    public class AppFile
    {
        //文件信息
        public string Filename;
        public string Filepath;
        public FileType Filetype;
        //删除类型
        public CleanType Cleantype;

        public AppFile(string name, FileType type, CleanType ctype)
        {
            this.Cleantype = ctype;
            this.Filename = name;
            this.Filetype = type;
        }

        /// <summary>
        /// Defaults to an empty name, FileType.Folder and CleanType.AppNeed.
        /// </summary>
        public AppFile()
        {
            Filename = string.Empty;
            Filetype = FileType.Folder;
            Cleantype = CleanType.AppNeed;
        }
    }

    //忽略程序
    public class IgnoreApp
    {
        public string Indentifier;
        public string IgnorePath;
        public FileType Filetype;
        public AppIgnoreType Ignoretype;

        public IgnoreApp()
        {
            Indentifier = string.Empty;
            IgnorePath = string.Empty;
            Filetype = FileType.Folder;
            Ignoretype = AppIgnoreType.ByApp;
        }
    }
    #endregion

}
