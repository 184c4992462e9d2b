/*
 * A hat prop component that stores placement values and flags, offers a static lookup from HatID
 * to display name, and can swap its texture to match a skin tone. GetHatName is a fixed table:
 * each listed ID returns its label, and any other value returns "Hat". LoadCustomTextureSkinTone
 * finds the first MeshRenderer under the object and builds a Resources path from the character
 * name, hat ID and skin tone, falling back to a generic prop path. It then writes the texture into
 * the material's "_MainTex" slot, on a per-renderer material in play mode and on the shared
 * material in the editor.
 */
using UnityEngine;

[System.Serializable]
public class Hat : MonoBehaviour
{
    /// <summary>
    /// Defaults are no offset, no rotation and unit scale; this class only stores these values and
    /// never applies them itself.
    /// </summary>
    [SerializeField]
    public Vector3 localPosition = Vector3.zero;
    [SerializeField]
    public Vector3 localRotation = Vector3.zero;
    [SerializeField]
    public Vector3 localScale = Vector3.one;
    /// <summary>
    /// None of this class's methods read either flag.
    /// </summary>
    public bool enableHair = false;
    public bool hasCustomSkinTone = false;

    /// <summary>
    /// Display names do not always follow the enum names, so use this table rather than the ID
    /// text. For example, pharaohGolden shows as "Zombie's Headdress" and bambooHatGold shows as
    /// "Colorful Farmer Hats".
    /// </summary>
    public static string GetHatName(HatID hat)
    {
        if (hat == HatID.NullHat)
        {
            return "None";
        }
        else if (hat == HatID.crown)
        {
            return "Winner's Crown";
        }
        else if (hat == HatID.wizardHat)
        {
            return "Wizard Hat";
        }
        else if (hat == HatID.roseCrown)
        {
            return "Rose Crown";
        }
        else if (hat == HatID.pilos)
        {
            return "Pilos";
        }
        else if (hat == HatID.neptunesCrown)
        {
            return "Neptune's Crown";
        }
        else if (hat == HatID.moaiHat)
        {
            return "Moai's Hat";
        }
        else if (hat == HatID.hedjet)
        {
            return "Hedjet";
        }
        else if (hat == HatID.deerAntlers)
        {
            return "Cutey Deer";
        }
        else if (hat == HatID.alienMask)
        {
            return "Alien Mask";
        }
        else if (hat == HatID.laurel)
        {
            return "Laurel";
        }
        else if (hat == HatID.nefertiti)
        {
            return "Nefertiti's Crown";
        }
        else if (hat == HatID.pharaoh)
        {
            return "Pharaoh's Headdress";
        }
        else if (hat == HatID.headband)
        {
            return "Gem Headband";
        }
        else if (hat == HatID.mask)
        {
            return "Khmok";
        }
        else if (hat == HatID.military)
        {
            return "Commander's Helmet";
        }
        else if (hat == HatID.minotaur)
        {
            return "Minotaur Helm";
        }
        else if (hat == HatID.rapanui)
        {
            return "Headdress";
        }
        else if (hat == HatID.rapanui_mask)
        {
            return "Tiki Mask";
        }
        else if (hat == HatID.royalHat)
        {
            return "Khmer Crown";
        }
        else if (hat == HatID.skull)
        {
            return "Deer Skull";
        }
        else if (hat == HatID.wings)
        {
            return "Mercury's Wings";
        }
        else if (hat == HatID.laurelGolden)
        {
            return "Golden Laurel";
        }
        else if (hat == HatID.nefertitiGolden)
        {
            return "Nefertiti's Golden Crown";
        }
        else if (hat == HatID.pharaohGolden)
        {
            return "Zombie's Headdress";
        }
        else if (hat == HatID.headbandGolden)
        {
            return "Golden Gem Headband";
        }
        else if (hat == HatID.maskGolden)
        {
            return "Golden Khmok";
        }
        else if (hat == HatID.militaryGolden)
        {
            return "Legionnaire's Helmet";
        }
        else if (hat == HatID.minotaurGolden)
        {
            return "Golden Minotaur Helm";
        }
        else if (hat == HatID.rapanuiGolden)
        {
            return "Golden Headdress";
        }
        else if (hat == HatID.rapanui_maskGolden)
        {
            return "Golden Tiki Mask";
        }
        else if (hat == HatID.royalHatGolden)
        {
            return "Golden Khmer Crown";
        }
        else if (hat == HatID.skullGolden)
        {
            return "Golden Deer Skull";
        }
        else if (hat == HatID.wingsGolden)
        {
            return "Mercury's Golden Wings";
        }
        else if (hat == HatID.archersHaircut)
        {
            return "Archer's Haircut";
        }
        else if (hat == HatID.bambooHat)
        {
            return "Farmer's Hat";
        }
        else if (hat == HatID.bambooHatGold)
        {
            return "Colorful Farmer Hats";
        }
        else if (hat == HatID.wizardHatGold)
        {
            return "Golden Wizard Hat";
        }


        // Any HatID not matched above lands here, so a value missing from the chain still gets a
        // generic label instead of an empty string.
        return "Hat";
    }

    public void LoadCustomTextureSkinTone(string characterName, HatID hatID, SkinTone skinID)
    {
        // GetComponentInChildren also searches this object itself and returns only the first
        // renderer it finds, so only that one renderer is retextured. With no renderer the call
        // does nothing.
        MeshRenderer mesh = GetComponentInChildren<MeshRenderer>();
        if (mesh == null)
        {
            return;
        }

        // The resource name comes from the enum member's ToString, so renaming a HatID member
        // changes which texture file is looked up.
        string skinString = hatID.ToString();
        // The gold bamboo variant has no textures of its own and reuses the plain bambooHat set.
        if (hatID == HatID.bambooHatGold)
        {
            skinString = HatID.bambooHat.ToString();
        }

        // The character-specific texture is tried first. There is no separator between
        // characterName and the hat ID, so any separator must already end characterName; the skin
        // tone is joined with "_".
        Texture2D tex = Resources.Load("Hat/Model/" + characterName + skinString + "_" + skinID.ToString()) as Texture2D;
        if (tex == null)
        {
            // Fallback is the shared prop texture for this hat and skin tone, used when the
            // character has no texture of its own.
            tex = Resources.Load("Hat/Model/MF_character_prop_" + skinString + "_" +
                skinID.ToString()) as Texture2D;
        }

        // If neither texture exists, the current material is left untouched.
        if (tex == null)
        {
            return;
        }

        // In play mode, .material gives this renderer its own material instance, so other objects
        // using the same material keep their texture. In the editor, writing to sharedMaterial
        // changes the material asset itself for everything that uses it.
        if (Application.isPlaying)
        {
            mesh.material.SetTexture("_MainTex", tex);
        }
        else
        {
            // A missing shared material is logged and the texture change is skipped.
            if (mesh.sharedMaterial == null)
            {
                Debug.LogError("Mesh render shared material null?");
                return;
            }
            mesh.sharedMaterial.SetTexture("_MainTex", tex);
        }
    }
}
