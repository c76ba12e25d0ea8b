/*
 * Serves stored media through a file cache on disk. On a cache miss, GetImagePath and LoadFileData
 * read the bytes from MEDIAService by hash and write them to a file named hash plus extension.
 * GetImageSrcPath calls GetImagePath for the ServerPath\temp\images folder and turns the cached
 * name into a /temp/images/ path. Once a cache file exists it is reused as is, so later changes in
 * the store are not seen through these methods.
 */
using System;
using System.IO;
using System.Web.Mail;
using System.Web;
using Nature.DAL;
using Nature.Model;
using Nature.Common;

namespace Nature.BLL
{
    public class MEDIAManager
    {
        /// <summary>
        /// 获取图片物理路径
        /// </summary>
        /// <param name="ImagePath">缓存路径</param>
        /// <param name="name">文件hash名</param>
        /// <param name="ftype">文件类型</param>
        /// <returns>图片文件名，失败时返回空字符串</returns>
        public static string GetImagePath(string ImagePath, string name, string ftype)
        {

            #region 获取图片文件类型
            // An empty or null type is looked up from the store by hash, so the cached file name
            // still gets an extension.
            if (String.IsNullOrEmpty(ftype))
            {
                ftype = MEDIAService.GetMediaType(name);
            }
            #endregion
            // For name "abc" and ftype "png", the cached file is ImagePath\abc.png and the method
            // returns "abc.png", not the full path.
            string strImageName = name + "." + ftype;
            #region 如有缓存文件直接显示
            string cachedFile = ImagePath + "\\" + strImageName;
            #endregion
            try
            {
                #region 没缓存文件信息
                // The store is read only on a cache miss; an existing file is used without
                // checking its content.
                if (!File.Exists(cachedFile))
                {
                    byte[] mediaData = MEDIAService.ReadMedia(name);
                    // Null or empty data returns "" before any folder or file is created, so no
                    // empty cache file is left.
                    if (mediaData == null)
                    {
                        return "";
                    }
                    if (mediaData.Length == 0)
                    {
                        return "";
                    }
                    if (!Directory.Exists(ImagePath))
                    {
                        Directory.CreateDirectory(ImagePath);
                    }
                    //写文件
                    FileStream fileStream = File.Create(cachedFile);
                    fileStream.Write(mediaData, 0, mediaData.Length);
                    fileStream.Close();
                    fileStream.Dispose();
                }
                #endregion
                return strImageName;
            }
            catch (Exception e)
            {
                // Any exception, from the store read or the file write, is logged with its stack
                // trace and leads to the "" result below.
                Logger.Log(Logger.LEVEL.ERROR,"GetImagePath",e.Message+e.StackTrace);
                Console.WriteLine(e.Message);
            }
            return "";
        }

        /// <summary>
        /// 获取图片的访问路径
        /// </summary>
        /// <param name="name">文件hash名</param>
        /// <param name="filetype">文件类型</param>
        /// <returns>图片的访问路径，不存在时返回空字符串</returns>
        public static string GetImageSrcPath(string name, string filetype)
        {
            //接收文件名
            string fileName = name + "." + filetype;
         
          
            // ServerPath plus \temp\images names the same folder as the Path.Combine form passed
            // to GetImagePath below.
            string cachedFile = Path.Combine(ConfigManager.GetConfig("ServerPath") + "\\temp\\images",fileName);
            if (!File.Exists(cachedFile))
            {
               fileName = MEDIAManager.GetImagePath(Path.Combine(ConfigManager.GetConfig("ServerPath"), "temp\\images"), name, filetype);
               // If GetImagePath failed it returns "", so cachedFile becomes the folder itself, and
               // the File.Exists check below returns "".
               cachedFile = Path.Combine(Path.Combine(ConfigManager.GetConfig("ServerPath"), "temp\\images"), fileName);
            }

            if (!File.Exists(cachedFile))
            {
                return "";
            }
            
            // The result is a site-relative path, e.g. "/temp/images/abc.png", not a file system
            // path.
            return "/temp/images/" + fileName;
        }

        /// <summary>
        /// 保存媒体文件
        /// </summary>
        /// <param name="hash"></param>
        /// <param name="filetype"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool SaveMedia(string hash, string filetype, byte[] data)
        {
           return MEDIAService.SaveMedia(hash, filetype, data);
        }

        public static byte[] LoadFileData(string fileName)
        {
            //获取文件路径,这里开启缓存服务，没有缓存先进行缓存
            return LoadFileData(ConfigManager.GetConfig("ServerPath") + "\\temp\\images", fileName);
        }

        public static byte[] LoadFileData(string Cache_Path, string strImageName)
        {
            // The folder is created up front, even when the file is already cached.
            if (!Directory.Exists(Cache_Path))
            {
                Directory.CreateDirectory(Cache_Path);
            }
            string cachedFile = Cache_Path + "\\" + strImageName; 
            if (!File.Exists(cachedFile))
            {
                // The hash is the text before the first dot: "abc.png" gives "abc", and a name
                // without a dot is used whole.
                string[] nameParts = strImageName.Split('.');
                // The data is read and checked before the file is created, so a null result from
                // ReadMedia throws without leaving an empty file behind.
                byte[] mediaData = MEDIAService.ReadMedia(nameParts[0]);
                int dataLength = mediaData.Length;
                FileStream fstream = File.Create(cachedFile);
                fstream.Write(mediaData, 0, dataLength);
                fstream.Close();
                fstream.Dispose();
                // On a miss, the bytes just read are returned directly; on a hit they are read
                // back from the cached file.
                return mediaData;
            }
            return FileUtil.ReadFile(cachedFile);
        }

        public static byte[] ReadMedia(string hash)
        {
           return MEDIAService.ReadMedia(hash);
        }

        /// <summary>
        /// Returns the bytes and passes the stored type out through type.
        /// </summary>
        public static byte[] ReadMedia(string hash, out string type)
        {
           return MEDIAService.ReadMedia(hash, out type);
        }
    }
}
