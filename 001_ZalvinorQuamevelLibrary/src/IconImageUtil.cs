using System;
using System.Collections.Generic;

using IWshRuntimeLibrary;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 클라우드앱의 아이콘 및 바로가기 생성을 위한 Util Class
    /// </summary>
    public class IconImageUtil
    {
        /// <summary>
        /// 바탕화면에 바로가기 생성
        /// </summary>
        /// <param name="url">원격지 URL</param>
        /// <param name="param">파라미터</param>
        /// <param name="iconPath">아이콘 경로</param>
        /// <param name="shortCutName">바로가기 이름</param>
        /// <returns>바로가기 생성 Boolean 값를 리턴합니다.</returns>
        public static bool CreateShortCut(String url, String param, String iconPath, String shortCutName)
        {
            bool rtnValue = false;

            try
            {
                // The shortcut is always written to the current user's desktop as
                // "<shortCutName>.lnk", so shortCutName must be a bare file name without an
                // extension.
                IWshShortcut MyShortcut = (IWshShortcut)new WshShellClass().CreateShortcut(
                                       String.Format(@"{0}\{1}.lnk",
                                        Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)
                                        , shortCutName));

                MyShortcut.TargetPath = url;
                MyShortcut.Arguments = param;
                MyShortcut.IconLocation = iconPath;
                // Save writes the .lnk file, replacing an existing shortcut of the same name. Any
                // COM or IO failure is reported only as false, with no detail.
                MyShortcut.Save();
                rtnValue = true;
            }
            catch (Exception)
            {
                rtnValue = false;
            }

            return rtnValue;
        }


        /// <summary>
        /// 지정된 경로에 바로가기 생성
        /// </summary>
        /// <param name="targetPath">대상경로(exe 실행파일등)</param>
        /// <param name="shortCutName">바로가기 이름</param>
        ///<param name="arguments">인자</param>
        ///<param name="iconPath">아이콘경로</param>
        ///<param name="description">설명</param>
        ///<param name="workingDirectory">작업디렉토리</param>
        /// <returns>바로가기 생성 Boolean 값를 리턴합니다.</returns>
        public static bool CreateShortCut(String targetPath, String shortCutName, String arguments, String iconPath, String description, string workingDirectory)
        {
            bool rtnValue = false;

            try
            {
                // Unlike the other overload, shortCutName here is the full path of the shortcut
                // file. WSH accepts it only when it ends in .lnk or .url.
                IWshShortcut MyShortcut = (IWshShortcut)new WshShellClass().CreateShortcut(shortCutName);
                MyShortcut.TargetPath = targetPath;
                MyShortcut.Arguments = arguments;
                MyShortcut.IconLocation = iconPath;
                MyShortcut.Description = description;
                MyShortcut.WorkingDirectory = workingDirectory;                
                MyShortcut.Save();
                rtnValue = true;
            }
            catch (Exception)
            {
                rtnValue = false;
            }

            return rtnValue;
        }


        /// <summary>
        /// 로컬에 저장되어 있는 ICON 파일을 IMageList에 아이콘 + 이미지로 변환하여 등록
        /// </summary>
        /// <param name="appFileName">File Access Name</param>
        /// <param name="cloudIconPath">Service Open Type Icon</param>
        /// <param name="imageList">image List</param>
        /// <param name="serverURL">DCPE Domain</param>
        /// <param name="serverDomain">User Domain</param>
        /// <param name="isDCPE_V2">2.1 Version 여부. 안붙으면 3.0</param>
        /// <param name="isIconDefault">icon 없어서 디폴트 적용했는지 여부</param>
        public static void IconImageCreate(string appFileName, string cloudIconPath, ref ImageList imageList, string serverURL, string serverDomain, bool isDCPE_V2, ref bool isIconDefault)
        {
            try
            {
                WebRequest request;

                // URL rules: version 2.1 appends appFileName to serverURL as given. Otherwise
                // "icon64_cloudpc_def" maps to its plain .png, and every other name maps to
                // "<name>_default.png".
                if (isDCPE_V2)
                    request = WebRequest.Create(String.Format("{0}{1}", serverURL, appFileName));
                else if (appFileName.Equals("icon64_cloudpc_def", StringComparison.CurrentCultureIgnoreCase))
                    request = WebRequest.Create(String.Format("{0}/images/icon/{1}.png", serverURL, appFileName));
                else
                    request = WebRequest.Create(String.Format("{0}/images/icon/{1}_default.png", serverURL, appFileName));
                
                HttpWebResponse response = null;
                try
                {
                    // This is reset first so that a caller reusing the flag sees false whenever
                    // the specific icon loads.
                    isIconDefault = false;
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (Exception ex)
                {
                    // GetResponse throws on 4xx/5xx as well as on network errors, so any failure
                    // falls back to the common default icon. If that request also fails, the
                    // exception reaches the outer catch. An error's response is closed, freeing its connection.
                    (ex as WebException)?.Response?.Close();
                    request = WebRequest.Create(String.Format("{0}/images/apps/icon64_common_def.png", serverURL));
                    response = (HttpWebResponse)request.GetResponse();
                    isIconDefault = true;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream input = response.GetResponseStream())
                    {
                        // File name example: "apps/foo.png" becomes "foo.ico" under <system
                        // drive>:\Melralia\DCloud\icon\<serverDomain>\. FileStream does not create
                        // that folder. Create truncates an existing file, which holds the new icon alone.
                        using (FileStream output = new FileStream(String.Format(@"{2}:\Melralia\DCloud\icon\{0}\{1}.ico", serverDomain, appFileName.Substring(appFileName.LastIndexOf("/") + 1).Replace(".png", ""), ResourcesUtil.GetSystemDriveLabel()), FileMode.Create))
                        {

                            // Two separate copies are needed because the HTTP stream reads forward
                            // only and each conversion below consumes its own stream.
                            using (Stream imageStream = new MemoryStream())
                            using (Stream iconStream = new MemoryStream())
                                StreamCopyTo(input, output, imageStream, iconStream, cloudIconPath, ref imageList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Stream을 Byte단위로 Read/Write를 한다.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="outPut"></param>
        /// <param name="imageStream"></param>
        /// <param name="iconStream"></param>
        /// <param name="cloudIconPath"></param>
        /// <param name="imageList"></param>
        public static void StreamCopyTo(Stream input, Stream outPut, Stream imageStream, Stream iconStream, string cloudIconPath, ref ImageList imageList)
        {
            byte[] buffer = new byte[16 * 1024];
            int read;
            // Every chunk goes to both buffers, so both end up holding identical bytes of the
            // whole image; each is read from its start.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                imageStream.Write(buffer, 0, read);
                iconStream.Write(buffer, 0, read);
            }
            imageStream.Position = 0;
            iconStream.Position = 0;

            // The ImageList entry is 32x32 with a 16x16 overlay at (16,16), so the overlay fills
            // the bottom-right quarter.
            ConvertToImage(imageStream, cloudIconPath, ref imageList, 32);
            // The .ico is 48x48 with an 18x18 overlay at (30,30). 30 + 18 = 48, so it sits flush
            // in the bottom-right corner.
            ConvertToIcon(iconStream, outPut, cloudIconPath, 48);
        }

        /// <summary>
        /// 이미지 스트림 정보를 아이콘으로 변환
        /// </summary>
        /// <param name="input">스트림</param>
        /// <param name="output"></param>
        /// <param name="imagePath"></param>
        /// <param name="size"></param>
        /// <param name="preserveAspectRatio"></param>
        /// <returns></returns>
        public static bool ConvertToIcon(Stream input, Stream output, String imagePath, int size = 16, bool preserveAspectRatio = false)
        {
            Bitmap inputBitmap = (Bitmap)Image.FromStream(input);
            if (inputBitmap != null)
            {
                int width;
                int height;
                if (preserveAspectRatio)
                {
                    width = size;
                    // Integer division. For example, 100x50 at size 48 gives 48x24. With the
                    // default false, the image is stretched to a square.
                    height = inputBitmap.Height * size / inputBitmap.Width;
                }
                else
                {
                    width = height = size;
                }
                Bitmap iconBitmap = new Bitmap(inputBitmap, new Size(width, height));
                inputBitmap.Dispose();

                if (imagePath != "")
                {
                    Graphics g = Graphics.FromImage(iconBitmap);
                    // The overlay must be embedded under
                    // "Zalvinor.Quamevel.Library.Resources.<imagePath>". Only an empty imagePath
                    // skips the overlay.
                    Image img = Image.FromStream(Assembly.GetAssembly(typeof(Properties.Resources)).GetManifestResourceStream(
                            String.Format("Zalvinor.Quamevel.Library.Resources.{0}", imagePath)));
                    g.DrawImage(img, 30, 30, 18, 18);
                    img.Dispose();
                    g.Dispose();
                }

                if (iconBitmap != null)
                {
                    using (var memory = new MemoryStream())
                    {
                        iconBitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        iconBitmap.Dispose();

                        // The writer is only flushed, never disposed, so output stays open and
                        // remains owned by the caller.
                        BinaryWriter iconWriter = new BinaryWriter(output);
                        if (output != null && iconWriter != null)
                        {
                            // ICONDIR: reserved 0, type 1 (icon), image count 1.
                            iconWriter.Write((byte)0);
                            iconWriter.Write((byte)0);
                            iconWriter.Write((short)1);
                            iconWriter.Write((short)1);
                            // Width and height are single bytes. 256 is written as 0, which ICO
                            // readers treat as 256, and larger sizes wrap.
                            iconWriter.Write((byte)width);
                            iconWriter.Write((byte)height);
                            iconWriter.Write((byte)0);
                            iconWriter.Write((byte)0);
                            // Planes 0, then 32 bits per pixel.
                            iconWriter.Write((short)0);
                            iconWriter.Write((short)32);
                               

                            // The image data is the whole PNG. Vista and later read PNG payloads
                            // inside ICO files directly.
                            iconWriter.Write((int)memory.Length);
                            // 22 is the data offset: the 6-byte ICONDIR plus one 16-byte directory
                            // entry.
                            iconWriter.Write(22);
                            iconWriter.Write(memory.ToArray());
                            iconWriter.Flush();
                            return true;
                        }
                    }

                    return false;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// 이미지 스트림 정보를 이미지로 변환
        /// </summary>
        /// <param name="input"></param>
        /// <param name="imagePath"></param>
        /// <param name="imageList"></param>
        /// <param name="size"></param>
        /// <param name="preserveAspectRatio"></param>
        /// <returns></returns>
        public static bool ConvertToImage(Stream input, String imagePath, ref ImageList imageList, int size = 16, bool preserveAspectRatio = false)
        {
            Bitmap inputBitmap = (Bitmap)Image.FromStream(input);
            if (inputBitmap != null)
            {
                int width;
                int height;
                if (preserveAspectRatio)
                {
                    width = size;
                    height = inputBitmap.Height * size / inputBitmap.Width;
                }
                else
                {
                    width = height = size;
                }
                Bitmap iconBitmap = new Bitmap(inputBitmap, new Size(width, height));
                inputBitmap.Dispose();

                if (imagePath != "")
                {
                    Graphics g = Graphics.FromImage(iconBitmap);
                    Image img = Image.FromStream(Assembly.GetAssembly(typeof(Properties.Resources)).GetManifestResourceStream(
                            String.Format("Zalvinor.Quamevel.Library.Resources.{0}", imagePath)));
                    g.DrawImage(img, 16, 16, 16, 16);
                    img.Dispose();
                    g.Dispose();
                }

                // ImageList stores the image at its own ImageSize, so the 32x32 size used here
                // only matches if the list is set to 32x32.
                imageList.Images.Add(iconBitmap);
                return true;
            }

            return false;
        }

    }
}
