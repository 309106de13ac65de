using System.Runtime.InteropServices; 
using System.Text; 
namespace MultiServer
{
	[ComVisible(false)]
	public class AIniFileAccessor
	{
		public string path; 

		[DllImport("kernel32")] 
		private static extern long WritePrivateProfileString(string section,string key, 
			string val,string filePath); 

		[DllImport("kernel32")] 
		private static extern int GetPrivateProfileString(string section,string key, 
			string def, StringBuilder retVal, int size, string filePath); 

		/// <summary> 
		/// INI文件读写类的构造函数 
		/// </summary> 
		/// <param name="INIPath">文件路径</param> 
		public AIniFileAccessor(string INIPath) 
		{ 
			// A path without a directory is looked up in the Windows directory.
			path = INIPath; 
		} 
		/// <summary> 
		/// 写INI文件 
		/// </summary> 
		/// <param name="Section">项目名称(如 [TypeName] )</param> 
		/// <param name="Key">键</param> 
		/// <param name="Value">值</param> 
		public void IniWriteValue(string Section,string Key,string Value) 
		{ 
			WritePrivateProfileString(Section, Key, Value, this.path);
		} 

		/// <summary> 
		/// 读取INI文件指定 
		/// </summary> 
		/// <param name="Section">项目名称(如 [TypeName] )</param> 
		/// <param name="Key">键</param> 
		public string IniReadValue(string Section,string Key) 
		{ 
			StringBuilder temp = new StringBuilder(255);
			// A missing key yields the empty default, and at most 254 characters plus a terminator
			// fit the 255-slot buffer, so longer values come back truncated.
			GetPrivateProfileString(Section,Key,"",temp, 255, this.path);
			return temp.ToString();
		} 
	}
}
