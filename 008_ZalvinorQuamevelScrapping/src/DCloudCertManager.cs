using Zalvinor.Quamevel.Log;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Scrapping.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace Zalvinor.Quamevel.Scrapping
{
    /// <summary>
    /// 인증서 관리 모듈 : 드라이브 목록, 드라이브 별 인증서(NPKI) 파일 정보, 인증서 파일 서버 등록
    /// </summary>
    class DCloudCertManager
    {
        /// <summary>
        /// Passed to QuamevelLog as the source of this class's log lines.
        /// </summary>
        readonly Type classType = typeof(DCloudCertManager);

        /// <summary>
        /// 인증서를 찾을 수 있는 드라이브 목록 (시스템 드라이브와 준비된 드라이브 문자)
        /// </summary>
        public string GetDriveList()
        {
            // UrlEncode leaves "0000" and "true" unchanged.
            ResultObject resultObject = new ResultObject
            {
                resultCode = HttpUtility.UrlEncode("0000"),
                resultMsg = HttpUtility.UrlEncode("true"),
                driveList = new List<string> { QuamevelScrappingUtil.systemDrive },
                certFileList = null
            };

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // For example "C:\" gives "C".
                string driveName = drive.Name.Substring(0, 1);
                // Only lettered drives that are ready are listed, and a letter already in the list
                // is not repeated; IsReady is false for an empty optical drive.
                if (drive.Name.Length > 1 && drive.Name[1] == ':' && drive.IsReady && !resultObject.driveList.Contains(driveName))
                {
                    resultObject.driveList.Add(driveName);
                }
            }
            return JsonUtil.SerializeJSon(resultObject);
        }

        /// <summary>
        /// 드라이브의 NPKI 폴더(드라이브:\NPKI\기관\USER\인증서폴더\signCert.der) 인증서 파일 정보 목록
        /// </summary>
        public string GetCertFileInfoList(string driveName)
        {
            ResultObject resultObject = new ResultObject
            {
                resultCode = HttpUtility.UrlEncode("0000"),
                resultMsg = HttpUtility.UrlEncode("true")
            };

            // driveName is a bare letter; for example "D" gives D:\NPKI.
            DirectoryInfo npki = new DirectoryInfo(Path.Combine(driveName + ":" + Path.DirectorySeparatorChar, "NPKI"));
            if (npki.Exists)
            {
                // Only the layout NPKI\<CA>\USER\<folder>\signCert.der is searched; a CA folder
                // without USER is skipped.
                foreach (DirectoryInfo ca in npki.GetDirectories())
                {
                    DirectoryInfo user = new DirectoryInfo(Path.Combine(ca.FullName, "USER"));
                    if (!user.Exists)
                    {
                        continue;
                    }
                    foreach (DirectoryInfo certFolder in user.GetDirectories())
                    {
                        FileInfo certFile = new FileInfo(Path.Combine(certFolder.FullName, "signCert.der"));
                        if (certFile.Exists)
                        {
                            // One unreadable signCert.der makes the certificate constructor throw,
                            // which ends the whole listing.
                            resultObject.certFileList.Add(GetCertFileInfo(certFile));
                        }
                    }
                }
            }
            return JsonUtil.SerializeJSon(resultObject);
        }

        /// <summary>
        /// 인증서 파일(signCert.der) 정보. 이름과 경로는 URL 인코딩.
        /// </summary>
        public Certfilelist GetCertFileInfo(FileInfo certFile)
        {
            // Only the public certificate is read here; signPri.key is never opened.
            X509Certificate2 cert = new X509Certificate2(certFile.FullName);

            return new Certfilelist
            {
                certName = HttpUtility.UrlEncode(cert.GetNameInfo(X509NameType.SimpleName, false)),
                certFolderName = HttpUtility.UrlEncode(certFile.Directory.Name),
                NotBefore = cert.NotBefore.ToString("yyyy-MM-dd"),
                expiredDate = cert.NotAfter.ToString("yyyy-MM-dd"),
                expiredDate2 = cert.NotAfter.ToString("yyyyMMdd"),
                caName = HttpUtility.UrlEncode(cert.GetNameInfo(X509NameType.SimpleName, true)),
                ca = certFile.Directory.Parent.Parent.Name,
                certInfo = HttpUtility.UrlEncode(cert.Subject),
                certPath = HttpUtility.UrlEncode(certFile.FullName),
                certSerialNumber = cert.SerialNumber
            };
        }

        /// <summary>
        /// 인증서 파일(signCert.der, signPri.key) 서버 등록
        /// </summary>
        public string RegisterCertFile(string companyCode, string companyNo, string certFilePassword, string userId, string certPath, string scrappingApiUrl, string hashKey, string tokenId)
        {
            // API Gateway 주소 (프로토콜://호스트/) 의 서버 시간 확인
            string protocol = scrappingApiUrl.Substring(0, scrappingApiUrl.IndexOf("://") + 3);
            string host = scrappingApiUrl.Substring(protocol.Length);
            // The server time is only logged and does not affect the upload.
            QuamevelLog.LogWrite(classType, QuamevelLog.Level.DEBUG, string.Format("서버 시간 : {0}", QuamevelScrappingUtil.GetTimeStamp(protocol + host.Substring(0, host.IndexOf("/") + 1))));

            FileInfo certFile = new FileInfo(certPath);
            // certPath points at signCert.der, and signPri.key must be in the same folder.
            Certfilelist certInfo = GetCertFileInfo(certFile);

            // The certificate is sent before the key, and the loop stops at the first failure, so
            // a certificate can be registered without its key.
            foreach (string fileName in new[] { "signCert.der", "signPri.key" })
            {
                if (!QuamevelScrappingUtil.RequestCertFileUpload(companyCode, companyNo, certFilePassword, certInfo.NotBefore, certInfo.expiredDate, userId,
                    Path.Combine(certFile.DirectoryName, fileName), scrappingApiUrl, hashKey, tokenId))
                {
                    return JsonUtil.resultData("E003", "인증서 등록에 실패했습니다.");
                }
            }
            return JsonUtil.resultData("0000", "true");
        }
    }
}
