using UnityEngine;

// The boot scene as Unity's would hold it: the objects that the game's scripts expect when they start.
public static class BootScene
{
    public static GameObject Build()
    {
        GameObject systems = new GameObject("Systems");
        systems.SetActive(false);
        systems.AddComponent<InstanceController>();
        systems.SetActive(true);
        return systems;
    }
}
