/*
 * Returns the MD5 digest of a string's UTF-8 bytes as lowercase hexadecimal text.
 */
using System;
using System.Text;
using System.Security.Cryptography;

using UnityEngine;

[NotConverted]
[NotRenamed]
public static class MD5Wrapper
{
	[NotRenamed]
	public static string Md5Sum (string strToEncrypt)
	{
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding ();
		byte[] bytes = ue.GetBytes (strToEncrypt);
		
		// hash bytes
		System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider ();
		byte[] hashBytes = md5.ComputeHash (bytes);
		
		// Convert the hash bytes to a string (base 16)
		string hashString = string.Empty;
		
		for (int i = 0; i < hashBytes.Length; i++) {
			// Each byte becomes two hex digits: byte 10 gives "a", padded to "0a", so the 16
			// digest bytes make 32 characters.
			hashString += System.Convert.ToString (hashBytes [i], 16).PadLeft (2, '0');
		}
		
		return hashString.PadLeft (32, '0');
	}
}
