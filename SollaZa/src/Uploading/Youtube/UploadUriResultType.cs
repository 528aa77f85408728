namespace SollaZa.Uploading.Youtube
{
	public enum UploadUriResultType
	{
		Success,
		/// <summary>
		/// NotLinked is reported when the upload request fails with a 401 message.
		/// </summary>
		NotLinked,
		OtherError
	}
}
