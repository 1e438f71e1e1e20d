using ICL;

internal sealed partial class IPhoneFileSystem
{
	/// <summary>
	/// The connected iPhone, or null before a connection.
	/// </summary>
	internal IPhoneInfo IPhoneInfo { get; private set; }

	protected override string DeviceFolder
	{
		get { return IPhoneInfo.MediaFolder; }
	}
}
