/*
 * Exposes device and app queries as static calls with no native work behind them: CopyText does
 * nothing, GetIPV6 returns its argument, and every other method returns an empty string.
 */
using UnityEngine;

public class IOSSysUtil{
	
	
	public static void CopyText(string textList) {
	}
	
	public static string GetIDFA() {
		return string.Empty;
	}

	public static string GetUUID() {
		return string.Empty;
	}

	public static string GetAppShortVersion() {
		return string.Empty;
	}

	public static string GetDeviceVersion() {
		return string.Empty;
	}

	public static string ApplicationDocumentsDirectory()
	{
		return string.Empty;
	}
	
	public static string ApplicationCacheDirectory()
	{
		return string.Empty;
	}
	
	public static string ApplicationTmpDirectory()
	{
		return string.Empty;
	}

	public static string SystemLanguage()
	{
		return string.Empty;
	}

	/// <summary>
	/// Returns the argument unchanged, so null in gives null out.
	/// </summary>
	public static string GetIPV6(string ip)
	{
		return ip;
	}
}
