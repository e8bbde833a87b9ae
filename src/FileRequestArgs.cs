/*
 * Wraps an HttpListener context as event data that exposes its request, response and user, and
 * reads files below a base folder. GetFile and TryGetFile validate the path, MapPath turns it into
 * a file name under the base path, and TryReadFile loads the bytes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
namespace App
{
public class FileRequestArgs : EventArgs
{
private HttpListenerContext _context;

private string _basePath;
/// <summary>
/// Internal, so only code in this assembly can create these arguments; both fields are set here and
/// never changed.
/// </summary>
internal FileRequestArgs(HttpListenerContext context, string basePath)
    : base()
{
	_context=context;
	_basePath=basePath;

}

public HttpListenerRequest Request
{
	get { return _context.Request; }
}

public HttpListenerResponse Response
{
	get { return _context.Response; }
}

public IPrincipal User
{
	get { return _context.User; }
}

/// <summary>
/// Trims the configured leading characters, appends the rest to the base path through a format
/// string, then replaces one character with another throughout the result.
/// </summary>
private string MapPath(string path)
{
	string original=path;
	char[] trimChars = new char[IntConstants.GetConstant(3824)];

	trimChars[IntConstants.GetConstant(3828)]=(char)IntConstants.GetConstant(3832)
	    ;
	trimChars[IntConstants.GetConstant(3836)]=(char)IntConstants.GetConstant(3840)
	    ;
	path = original.TrimStart(trimChars);

	return new StringBuilder(_basePath, IntConstants.GetConstant(3844))

	.AppendFormat(EmbeddedStrings.ReadString(14006), path).ToString()

	.Replace((char)IntConstants.GetConstant(3848), (char)IntConstants.GetConstant(3852));

}

/// <summary>
/// data starts as null and is set only when File.ReadAllBytes succeeds; any exception while reading
/// is swallowed.
/// </summary>
private static bool TryReadFile(string fileName, out byte[] data)
{
	data = null;

	if (!File.Exists(fileName)) { return IntConstants.GetConstant(3856)
	    != 0 ; }

	try
	{
		data = File.ReadAllBytes(fileName);
	}
	catch
	{
		return IntConstants.GetConstant(3860)
		    != 0 ;
	}

	return IntConstants.GetConstant(3864)
	    != 0 ;

}

public byte[] GetFile(string path)
{
	if (path == null) {
		throw new ArgumentNullException(EmbeddedStrings.ReadString(14015)
		    );
	}

	if (path.Length == 0) {
		throw new ArgumentException(EmbeddedStrings.ReadString(12156)
		    , EmbeddedStrings.ReadString(14015));
	}

	// Rejects the path when the embedded substring occurs past the index given by the constant.
	if (path.IndexOf(EmbeddedStrings.ReadString(14024)) > IntConstants.GetConstant(3868)
	)
	{
		throw new ArgumentException(EmbeddedStrings.ReadString(14029)
		    , EmbeddedStrings.ReadString(14015));
	}

	
	// The result of TryReadFile is not used, so a missing or unreadable file shows up only as a
	// null return.
	byte[] data; TryReadFile(MapPath(path), out data);

	return data;

}

/// <summary>
/// Throws on the same bad paths as GetFile, but returns TryReadFile's result instead of ignoring
/// it.
/// </summary>
public bool TryGetFile(string path, out byte[] data)
{
	if (path == null) {
		throw new ArgumentNullException(EmbeddedStrings.ReadString(14015)
		    );
	}

	if (path.Length == 0) {
		throw new ArgumentException(EmbeddedStrings.ReadString(12156)
		    , EmbeddedStrings.ReadString(14015));
	}

	if (path.IndexOf(EmbeddedStrings.ReadString(14024)) > IntConstants.GetConstant(3872)
	)
	{
		throw new ArgumentException(EmbeddedStrings.ReadString(14029)
		    , EmbeddedStrings.ReadString(14015));
	}

	return TryReadFile(MapPath(path), out data);

}

}//End of class: FileRequestArgs

}//End of Namespace
