// Stand-in for the Aliyun OSS SDK (Aliyun.OSS), the object storage service, which is not reached
// from here: a small working replacement that stores each object as a file under a local folder
// that stands for the bucket: <root>/<bucket>/<key>, where <root> is the environment variable
// OSS_LOCAL_ROOT, else <Application.persistentDataPath>/oss.
using System;
using System.IO;
using UnityEngine;

namespace Aliyun.OSS
{
    public class OssClient
    {
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, string securityToken)
        {
        }

        public void PutObject(string bucketName, string key, string fileToUpload)
        {
            string root = Environment.GetEnvironmentVariable("OSS_LOCAL_ROOT");
            if (string.IsNullOrEmpty(root))
            {
                root = Application.persistentDataPath + "/oss";
            }
            string target = Path.Combine(root, bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(fileToUpload, target, true);
        }
    }
}
