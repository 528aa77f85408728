namespace LorsaRix.Licensing
{
	internal enum EncryptionProvider
	{
		DES,
		RC2,
		Rijndael,
		TripleDES,
		RC4
	}
}
