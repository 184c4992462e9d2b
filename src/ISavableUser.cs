/// <summary>
/// Implementers hand out their user-level state as a SaveDict and restore it from one.
/// </summary>
public interface ISavableUser
{
	SaveDict GetSaveDictUser();
	void LoadSaveDictUser( SaveDict saveDict );
}
