/*
 * Fills one static Element field per slash-separated path by calling registerElement in initLevel,
 * then groups the three scroll elements into an array for indexed access.
 */
using UnityEngine;

public class LevelBase0 : LevelBase
{
    public static Element empBrief;

    public static Element Briefcase;

    public static Element empDragonTooth;

    public static Element dragonTooth;

    public static Element Cylinder;

    public static Element scrollFlat_0;

    public static Element scrollFlat_1;

    public static Element scrollFlat_2;

    public static Element butterflyDust;

    public static Element empMermaid;

    public static Element empSalamander;

    public static Element salamanderSkin;

    public static Element Police;

    public static Element Empty;

    public static Element AnotherBook;

    public static Element Circle;

    /// <summary>
    /// Holds scrollFlat_0 to scrollFlat_2 at indexes 0 to 2, and stays null until initLevel runs.
    /// </summary>
    public static Element[] scrollFlat_List;

    /// <summary>
    /// Must run before any of these fields are read, since each is null until assigned here.
    /// </summary>
    public static void initLevel()
    {
        empBrief = registerElement("empBrief");
        Briefcase = registerElement("empBrief/Briefcase");
        empDragonTooth = registerElement("empBrief/Briefcase/empDragonTooth");
        dragonTooth = registerElement("empBrief/Briefcase/empDragonTooth/dragonTooth");
        // These paths pass through Briefcase.001 and Empty.001, which get no field of their own.
        Cylinder = registerElement("empBrief/Briefcase/Briefcase.001/Cylinder");
        scrollFlat_0 = registerElement("empBrief/Briefcase/Briefcase.001/scrollFlat_0");
        scrollFlat_1 = registerElement("empBrief/Briefcase/Briefcase.001/scrollFlat_1");
        scrollFlat_2 = registerElement("empBrief/Briefcase/Briefcase.001/scrollFlat_2");
        butterflyDust = registerElement("empBrief/Briefcase/Empty.001/butterflyDust");
        empMermaid = registerElement("empBrief/Briefcase/empMermaid");
        empSalamander = registerElement("empBrief/Briefcase/empSalamander");
        salamanderSkin = registerElement("empBrief/Briefcase/empSalamander/salamanderSkin");
        Police = registerElement("empBrief/Briefcase/Police");
        Empty = registerElement("Empty");
        AnotherBook = registerElement("AnotherBook");
        Circle = registerElement("Circle");
        // Built last because the array stores the field values at this moment, so creating it
        // before the three assignments would fill it with nulls.
        scrollFlat_List = new Element[3] { scrollFlat_0, scrollFlat_1, scrollFlat_2 };
    }
}
