/*
 * Keeps named settings in an XML file whose path is the given name plus a fixed ".EPLicense"
 * suffix. Open must run first: it loads the file, or creates it with an empty CONFIG root. Each
 * setting is a Config element with a Key attribute and Value and Type children. The Set and Remove
 * methods edit the in-memory document and raise a change flag. Close, or the finalizer, writes the
 * document back only while that flag is set.
 */
using System;
using System.IO;
using System.Xml;

namespace com.obvolor.CALVORIX.EPLicense.InterfaceDef
{
	public class CConfig
	{
		string m_strName;
		string m_strFilePath;
		/// <summary>
		/// Null until Open runs; while it is null, the property methods throw or fall back to their
		/// failure result.
		/// </summary>
		XmlDocument m_clsXD = null;
		/// <summary>
		/// Set by SetProperty and RemoveProperty and cleared after a save, so Close writes only
		/// when something was edited.
		/// </summary>
		bool m_bHaveChanged = false;

		/// <summary>
		/// Folder part of the path, used by Open to create the folder and by Delete to build the
		/// paths of sibling files.
		/// </summary>
		string m_strPurePath = "";

		string m_strProjectName = "EPLicense";

		public CConfig(string strName)
		{
			m_strName = strName.Trim();
			m_strFilePath = m_strName + "." + m_strProjectName;
			
			int n = m_strFilePath.LastIndexOf("\\");

			// With no backslash the folder stays empty and the file lies in the current folder.
			if(n != -1)
				m_strPurePath = m_strFilePath.Substring(0, n);
		
		}


		/// <summary>
		/// Replaces only the file path and leaves m_strPurePath, so Open and Delete still use the
		/// folder taken from the constructor; unlike the constructor, the value is not trimmed.
		/// </summary>
		public string FilePathName
		{
			set
			{
				m_strFilePath = value + "." + m_strProjectName;
			}
		}

		/// <summary>
		/// Finalizer saves pending changes, so edits not followed by Close are still written when
		/// the object is collected. A save that fails there is dropped, since an exception on the
		/// finalizer thread would end the process.
		/// </summary>
		~CConfig()
		{
			try
			{
				Close(); 
			}
			catch
			{
			}
		}

		/// <summary>
		/// A missing file is saved at once with an empty root, so it exists before any Close. An
		/// existing file is loaded with the resolver set to null, so external references in it are
		/// not resolved.
		/// </summary>
		public void Open()
		{
			try
			{
				if( ! File.Exists(m_strFilePath))
				{
					if (m_strPurePath != "" && !System.IO.Directory.Exists(m_strPurePath))
						System.IO.Directory.CreateDirectory(m_strPurePath);
					m_clsXD = new XmlDocument();
					m_clsXD.LoadXml("<CONFIG></CONFIG>");
					m_clsXD.Save(m_strFilePath);
				}
				else
				{
					m_clsXD = new XmlDocument();
					m_clsXD.XmlResolver = null;
					m_clsXD.Load(m_strFilePath);
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		internal void Delete(string strName)
		{
        
			// Builds the path as folder, backslash, name and suffix, matching the constructor's
			// layout; a file that does not exist is ignored.
			string strTemp= strName + "." + m_strProjectName;
			if (m_strPurePath != "")
				strTemp = m_strPurePath + "\\" + strTemp;
        
			if (System.IO.File.Exists(strTemp))
			{
				System.IO.File.Delete(strTemp);
			}
		}

		public void Close()
		{

			try
			{
				// With no pending change this returns without checking the document, so Close is
				// harmless even if Open never ran.
				if (m_bHaveChanged)
				{

					if(m_clsXD == null)
						throw new Exception("文件未打开异常");

					m_clsXD.Save(m_strFilePath);
					m_bHaveChanged = false;
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Any failure, including a missing key, returns an empty string and also removes a
		/// matching entry. A Config whose Value has no text reads as an empty string.
		/// </summary>
		public string GetProperty(string strName)
		{
			try
			{
				if(m_clsXD == null)
					throw new Exception("文件未打开异常");
				
				// The key goes into the XPath unescaped, so a key holding an apostrophe makes
				// SelectSingleNode throw.
				string strXPath = "//Config[@Key='" + strName + "']";

				XmlNode xnode = m_clsXD.SelectSingleNode(strXPath);

				if(xnode == null)
					throw new Exception("不存在的信息项");				

				return xnode["Value"].InnerText;
			}
			catch
			{
				// HaveProPerty is checked first because RemoveProperty throws when no document is
				// open, while HaveProPerty returns false in that case.
				if (this.HaveProPerty(strName))
				{
					this.RemoveProperty(strName);
				}
				return "";
			}
		}

		/// <summary>
		/// Returns false instead of throwing when no document is open or the query fails.
		/// </summary>
		public bool HaveProPerty(string strName)
		{
			try
			{
				if(m_clsXD == null)
					throw new Exception("文件未打开异常");
        
				string strXPath = "//Config[@Key='" + strName + "']";

				XmlNode xnode = m_clsXD.SelectSingleNode(strXPath);

				if(xnode == null)
					return false;

				return true;
			}
			catch
			{
				return false;
			}
		}


		/// <summary>
		/// Reads the text written by the byte[] SetProperty, without checking the Type element.
		/// Unlike the string overload, any failure, including a missing key, throws a generic
		/// exception.
		/// </summary>
		public void GetProperty(string strName, out byte[] arrBytValue)
		{
			try
			{
				if(m_clsXD == null)
					throw new Exception("文件未打开异常");
				
				string strXPath = "//Config[@Key='" + strName + "']";

				XmlNode xnode = m_clsXD.SelectSingleNode(strXPath);

				if(xnode == null)
					throw new Exception("不存在的信息项");
				
				string strValue =  xnode["Value"].InnerText;

				// Each byte ends with an apostrophe, so the last piece is always empty and is
				// skipped. For example, "1'20'255'" splits into four pieces and gives bytes 1, 20
				// and 255, while empty text gives an empty array.
				string[] strTemp = strValue.Split('\'');

				byte[] arrBytTemp = new byte[strTemp.Length - 1];

				for(int i=0; i<strTemp.Length - 1; i++)
				{
					arrBytTemp[i] = Byte.Parse(strTemp[i]);
				}

				arrBytValue  = arrBytTemp;
			}
			catch
			{
				throw new Exception("Error");
			}

		}


		/// <summary>
		/// A new key gets a Config element appended under the root, with Type "string"; an existing
		/// key is overwritten and retyped.
		/// </summary>
		public void SetProperty(string strName, string strValue)
		{
			try
			{
				if(m_clsXD == null)
					throw new Exception("文件未打开异常");
				string strXPath = "//Config[@Key='" + strName + "']";

				XmlNode xnode = m_clsXD.SelectSingleNode(strXPath);

				if ( xnode == null)
				{
					XmlElement xconfig_node = m_clsXD.CreateElement("Config");
					XmlElement xvalue_node = m_clsXD.CreateElement("Value");
					XmlElement xtype_node = m_clsXD.CreateElement("Type");

					XmlAttribute xattr = m_clsXD.CreateAttribute("Key");
					xconfig_node.SetAttributeNode(xattr);

					xconfig_node.SetAttribute("Key", strName);

					xvalue_node.AppendChild(m_clsXD.CreateTextNode(strValue));

					xtype_node.AppendChild(m_clsXD.CreateTextNode("string"));

					xconfig_node.AppendChild(xvalue_node);
					xconfig_node.AppendChild(xtype_node);

					m_clsXD.DocumentElement.AppendChild(xconfig_node);
				}
				else
				{
					// An empty value is saved as a Value with no text node, so it is set as
					// inner text.
					xnode["Value"].InnerText = strValue;

					// A Type element with no text has no FirstChild, so this line throws and the
					// catch below removes the entry.
					xnode["Type"].FirstChild.Value = "string";
				}
				m_bHaveChanged = true;
			}
			catch
			{
				// Errors are not reported to the caller; an existing entry is dropped instead, so
				// a failed write leaves the key absent and marked as changed.
				if (this.HaveProPerty(strName))
				{
					this.RemoveProperty(strName);
				}
			}

		}

		/// <summary>
		/// Encodes each byte as decimal text followed by an apostrophe, so {1, 20, 255} becomes
		/// "1'20'255'". Unlike the string overload, a failure throws and the existing entry is
		/// kept.
		/// </summary>
		public void SetProperty(string strName, byte[] arrBytValue)
		{
			string strValue = "";
			for(int i=0;i<arrBytValue.Length;i++)
			{
				strValue +=  arrBytValue[i] + "'";
			}
			
			try
			{
				if(m_clsXD == null)
					throw new Exception("文件未打开异常");
				string strXPath = "//Config[@Key='" + strName + "']";

				XmlNode xnode = m_clsXD.SelectSingleNode(strXPath);

				if ( xnode == null)
				{
					XmlElement xconfig_node = m_clsXD.CreateElement("Config");
					XmlElement xvalue_node = m_clsXD.CreateElement("Value");
					XmlElement xtype_node = m_clsXD.CreateElement("Type");

					XmlAttribute xattr = m_clsXD.CreateAttribute("Key");
					xconfig_node.SetAttributeNode(xattr);

					xconfig_node.SetAttribute("Key", strName);

					xvalue_node.AppendChild(m_clsXD.CreateTextNode(strValue));

					xtype_node.AppendChild(m_clsXD.CreateTextNode("byte[]"));

					xconfig_node.AppendChild(xvalue_node);
					xconfig_node.AppendChild(xtype_node);

					m_clsXD.DocumentElement.AppendChild(xconfig_node);
				}
				else
				{
					xnode["Value"].InnerText = strValue;

					xnode["Type"].FirstChild.Value = "byte[]";
				}
				m_bHaveChanged = true;
			}
			catch
			{
				throw new Exception("Error");
			}

		}

		/// <summary>
		/// Throws when no document is open; an absent key changes nothing and does not raise the
		/// change flag.
		/// </summary>
		public void RemoveProperty(string strName)
		{
			if(m_clsXD == null)
				throw new Exception("文件未打开异常");
        
			string strXPath = "//Config[@Key='" + strName + "']";

			XmlNode xnode = m_clsXD.SelectSingleNode(strXPath);

			if(xnode != null)
			{
				xnode.ParentNode.RemoveChild(xnode);
				m_bHaveChanged = true;
			}
		}

	}

}
