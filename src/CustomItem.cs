/*
 * Asset that describes a shop item: its id, coin and gem prices, category, body slot and sprite.
 */
using UnityEngine;

[System.Serializable]
public class CustomItem : ScriptableObject
{
    public enum Category { Hats, Masks, Glasses, Outfits, Armor, Jewels, Boots, Special};
    public enum Slot { head, special, face, body, neck, handle, feet };
    public string itemName = "Nome do item aqui";
    public string itemId;
    public int costCoins;
    public int costGems;
    public Category Categoria;
    public Slot BodyPart;
    public Sprite objeto;

    public static Category StrToCategory(string str)
    {
        // Parses a category name into Category, for example "Hats", and throws on names not in the
        // enum.
        return (Category)System.Enum.Parse(typeof(Category), str);
    }
}
