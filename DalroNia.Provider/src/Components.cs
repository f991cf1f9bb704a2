using System.IO;
using System.IO.Compression;

namespace DalroNia.Components
{
	/// <summary>
	/// 注册页 (_Register) 检查用户名时输出的文字
	/// </summary>
	public static class File
	{
		public const string FetchCs = "用户名可以使用";
		public const string FetchCsIllegal = "用户名含有非法字符";
		public const string FetchCsExists = "用户名已被注册";
		public const string FetchCsReserved = "用户名为系统保留";
		/// <summary>oauth 参数为此值时表示第三方登录失败</summary>
		public const string FetchNull = "null";
	}

	/// <summary>
	/// ZIP 压缩
	/// </summary>
	public class Zip
	{
		/// <summary>
		/// 把目录压缩为 zip 文件（已存在则覆盖）
		/// </summary>
		public void CompressDirectory(string directory, string zipFile)
		{
			if (System.IO.File.Exists(zipFile))
				System.IO.File.Delete(zipFile);
			Directory.CreateDirectory(Path.GetDirectoryName(zipFile));
			ZipFile.CreateFromDirectory(directory, zipFile);
		}
	}
}
