/// <summary>
/// Implementers hand out their system-level state as a SaveDict and reload it from one.
/// </summary>
public interface ISavableSystem
{
	SaveDict GetSaveDictSystem();
	void LoadSaveDictSystem(SaveDict saveDict);
}
