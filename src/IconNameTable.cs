/*
 * Builds a lookup from icon identity to a resource string. Each key packs an IconName, a size and
 * a direct flag into one int through ToIconKey. Each value is the string StringResources.Lookup
 * returns for that entry's own argument. Most names have four entries, sizes 16 and 20 each with
 * direct false and true. ArrowReset, KeyReset and SaveCopy have only size-20 entries. IconSizes
 * lists the two sizes the table uses. The table is filled once, when the class is first used, and
 * nothing here adds or removes entries afterwards.
 */
using System.Collections.Generic;

/// <summary>
/// Static field initializers run in textual order before the class is first used, so IconSizes is
/// set before IconNames is built. If any StringResources.Lookup call throws during that build, the
/// runtime reports a TypeInitializationException on that access and on every later access to this
/// class in the same application domain.
/// </summary>
static class IconNameTable
{
    /// <summary>
    /// The two sizes that appear as keys in IconNames. readonly fixes only the array reference; its
    /// elements can still be written. The keys in IconNames were computed once at initialization,
    /// so later changes to this array do not change which keys exist.
    /// </summary>
    internal static readonly int[] IconSizes = new int[] { 16, 20 };

    /// <summary>
    /// Filled with the indexer form of the initializer, so a key that appeared twice would
    /// overwrite the earlier value rather than throw as Add does. All 150 StringResources.Lookup
    /// calls run up front, when the class is initialized. For ArrowReset, KeyReset and SaveCopy no
    /// size-16 key exists: reading such a key through the indexer throws KeyNotFoundException,
    /// while TryGetValue returns false.
    /// </summary>
    internal static readonly Dictionary<int, string> IconNames = new Dictionary<int, string>
    {
        [ToIconKey(IconName.FolderAdd, 16, direct: false)] = StringResources.Lookup(2038939862), 
        [ToIconKey(IconName.FolderAdd, 20, direct: false)] = StringResources.Lookup(2038941542), 
        [ToIconKey(IconName.FolderAdd, 16, direct: true)] = StringResources.Lookup(2038942263), 
        [ToIconKey(IconName.FolderAdd, 20, direct: true)] = StringResources.Lookup(2038941810), 
        [ToIconKey(IconName.Edit, 16, direct: false)] = StringResources.Lookup(2038943451), 
        [ToIconKey(IconName.Edit, 20, direct: false)] = StringResources.Lookup(2038942936), 
        [ToIconKey(IconName.Edit, 16, direct: true)] = StringResources.Lookup(2038944421), 
        [ToIconKey(IconName.Edit, 20, direct: true)] = StringResources.Lookup(2038943798), 
        [ToIconKey(IconName.Delete, 16, direct: false)] = StringResources.Lookup(2038944105), 
        [ToIconKey(IconName.Delete, 20, direct: false)] = StringResources.Lookup(2038945691), 
        [ToIconKey(IconName.Delete, 16, direct: true)] = StringResources.Lookup(2038945189), 
        [ToIconKey(IconName.Delete, 20, direct: true)] = StringResources.Lookup(2038946659), 
        [ToIconKey(IconName.ArrowReset, 20, direct: false)] = StringResources.Lookup(2038946131), 
        [ToIconKey(IconName.ArrowReset, 20, direct: true)] = StringResources.Lookup(2038947537), 
        [ToIconKey(IconName.CheckmarkCircle, 16, direct: false)] = StringResources.Lookup(2038946909), 
        [ToIconKey(IconName.CheckmarkCircle, 20, direct: false)] = StringResources.Lookup(2038947239), 
        [ToIconKey(IconName.CheckmarkCircle, 16, direct: true)] = StringResources.Lookup(2038948646), 
        [ToIconKey(IconName.CheckmarkCircle, 20, direct: true)] = StringResources.Lookup(2038947946), 
        [ToIconKey(IconName.ErrorCircle, 16, direct: false)] = StringResources.Lookup(2038948301), 
        [ToIconKey(IconName.ErrorCircle, 20, direct: false)] = StringResources.Lookup(2038949722), 
        [ToIconKey(IconName.ErrorCircle, 16, direct: true)] = StringResources.Lookup(2038949027), 
        [ToIconKey(IconName.ErrorCircle, 20, direct: true)] = StringResources.Lookup(2038949365), 
        [ToIconKey(IconName.Circle, 16, direct: false)] = StringResources.Lookup(2038950703), 
        [ToIconKey(IconName.Circle, 20, direct: false)] = StringResources.Lookup(2038950853), 
        [ToIconKey(IconName.Circle, 16, direct: true)] = StringResources.Lookup(2038950033), 
        [ToIconKey(IconName.Circle, 20, direct: true)] = StringResources.Lookup(2038950118), 
        [ToIconKey(IconName.DocumentArrowRight, 16, direct: false)] = StringResources.Lookup(2038950264), 
        [ToIconKey(IconName.DocumentArrowRight, 20, direct: false)] = StringResources.Lookup(2038950928), 
        [ToIconKey(IconName.DocumentArrowRight, 16, direct: true)] = StringResources.Lookup(2038952634), 
        [ToIconKey(IconName.DocumentArrowRight, 20, direct: true)] = StringResources.Lookup(2038952219), 
        [ToIconKey(IconName.FolderSync, 16, direct: false)] = StringResources.Lookup(2038953770), 
        [ToIconKey(IconName.FolderSync, 20, direct: false)] = StringResources.Lookup(2038954866), 
        [ToIconKey(IconName.FolderSync, 16, direct: true)] = StringResources.Lookup(2038955908), 
        [ToIconKey(IconName.FolderSync, 20, direct: true)] = StringResources.Lookup(2038825794), 
        [ToIconKey(IconName.Settings, 16, direct: false)] = StringResources.Lookup(2038826805), 
        [ToIconKey(IconName.Settings, 20, direct: false)] = StringResources.Lookup(2038827469), 
        [ToIconKey(IconName.Settings, 16, direct: true)] = StringResources.Lookup(2038829229), 
        [ToIconKey(IconName.Settings, 20, direct: true)] = StringResources.Lookup(2038830290), 
        [ToIconKey(IconName.Key, 16, direct: false)] = StringResources.Lookup(2038831386), 
        [ToIconKey(IconName.Key, 20, direct: false)] = StringResources.Lookup(2038833006), 
        [ToIconKey(IconName.Key, 16, direct: true)] = StringResources.Lookup(2038833739), 
        [ToIconKey(IconName.Key, 20, direct: true)] = StringResources.Lookup(2038834173), 
        [ToIconKey(IconName.ShieldCheckmark, 16, direct: false)] = StringResources.Lookup(2038833506), 
        [ToIconKey(IconName.ShieldCheckmark, 20, direct: false)] = StringResources.Lookup(2038835160), 
        [ToIconKey(IconName.ShieldCheckmark, 16, direct: true)] = StringResources.Lookup(2038835819), 
        [ToIconKey(IconName.ShieldCheckmark, 20, direct: true)] = StringResources.Lookup(2038835355), 
        [ToIconKey(IconName.Play, 16, direct: false)] = StringResources.Lookup(2038836984), 
        [ToIconKey(IconName.Play, 20, direct: false)] = StringResources.Lookup(2038836401), 
        [ToIconKey(IconName.Play, 16, direct: true)] = StringResources.Lookup(2038837916), 
        [ToIconKey(IconName.Play, 20, direct: true)] = StringResources.Lookup(2038838113), 
        [ToIconKey(IconName.DocumentAdd, 16, direct: false)] = StringResources.Lookup(2038837402), 
        [ToIconKey(IconName.DocumentAdd, 20, direct: false)] = StringResources.Lookup(2038838998), 
        [ToIconKey(IconName.DocumentAdd, 16, direct: true)] = StringResources.Lookup(2038838532), 
        [ToIconKey(IconName.DocumentAdd, 20, direct: true)] = StringResources.Lookup(2038840037), 
        [ToIconKey(IconName.FolderOpen, 16, direct: false)] = StringResources.Lookup(2038839547), 
        [ToIconKey(IconName.FolderOpen, 20, direct: false)] = StringResources.Lookup(2038841208), 
        [ToIconKey(IconName.FolderOpen, 16, direct: true)] = StringResources.Lookup(2038841890), 
        [ToIconKey(IconName.FolderOpen, 20, direct: true)] = StringResources.Lookup(2038842342), 
        [ToIconKey(IconName.FolderArrowRight, 16, direct: false)] = StringResources.Lookup(2038841783), 
        [ToIconKey(IconName.FolderArrowRight, 20, direct: false)] = StringResources.Lookup(2038842503), 
        [ToIconKey(IconName.FolderArrowRight, 16, direct: true)] = StringResources.Lookup(2038844307), 
        [ToIconKey(IconName.FolderArrowRight, 20, direct: true)] = StringResources.Lookup(2038844941), 
        [ToIconKey(IconName.Broom, 16, direct: false)] = StringResources.Lookup(2038844599), 
        [ToIconKey(IconName.Broom, 20, direct: false)] = StringResources.Lookup(2038846139), 
        [ToIconKey(IconName.Broom, 16, direct: true)] = StringResources.Lookup(2038845622), 
        [ToIconKey(IconName.Broom, 20, direct: true)] = StringResources.Lookup(2038847100), 
        [ToIconKey(IconName.Open, 16, direct: false)] = StringResources.Lookup(2038846485), 
        [ToIconKey(IconName.Open, 20, direct: false)] = StringResources.Lookup(2038846958), 
        [ToIconKey(IconName.Open, 16, direct: true)] = StringResources.Lookup(2038848446), 
        [ToIconKey(IconName.Open, 20, direct: true)] = StringResources.Lookup(2038847893), 
        [ToIconKey(IconName.ArrowExit, 16, direct: false)] = StringResources.Lookup(2038849426), 
        [ToIconKey(IconName.ArrowExit, 20, direct: false)] = StringResources.Lookup(2038848853), 
        [ToIconKey(IconName.ArrowExit, 16, direct: true)] = StringResources.Lookup(2038850335), 
        [ToIconKey(IconName.ArrowExit, 20, direct: true)] = StringResources.Lookup(2038849821), 
        [ToIconKey(IconName.ChatHelp, 16, direct: false)] = StringResources.Lookup(2038851273), 
        [ToIconKey(IconName.ChatHelp, 20, direct: false)] = StringResources.Lookup(2038852244), 
        [ToIconKey(IconName.ChatHelp, 16, direct: true)] = StringResources.Lookup(2038853281), 
        [ToIconKey(IconName.ChatHelp, 20, direct: true)] = StringResources.Lookup(2038852985), 
        [ToIconKey(IconName.DocumentText, 16, direct: false)] = StringResources.Lookup(2038853843), 
        [ToIconKey(IconName.DocumentText, 20, direct: false)] = StringResources.Lookup(2038855392), 
        [ToIconKey(IconName.DocumentText, 16, direct: true)] = StringResources.Lookup(2038854923), 
        [ToIconKey(IconName.DocumentText, 20, direct: true)] = StringResources.Lookup(2038856412), 
        [ToIconKey(IconName.Cart, 16, direct: false)] = StringResources.Lookup(2038855802), 
        [ToIconKey(IconName.Cart, 20, direct: false)] = StringResources.Lookup(2038857489), 
        [ToIconKey(IconName.Cart, 16, direct: true)] = StringResources.Lookup(2038858271), 
        [ToIconKey(IconName.Cart, 20, direct: true)] = StringResources.Lookup(2038858707), 
        [ToIconKey(IconName.KeyReset, 20, direct: false)] = StringResources.Lookup(2038858229), 
        [ToIconKey(IconName.KeyReset, 20, direct: true)] = StringResources.Lookup(2038859201), 
        [ToIconKey(IconName.Save, 16, direct: false)] = StringResources.Lookup(2038860147), 
        [ToIconKey(IconName.Save, 20, direct: false)] = StringResources.Lookup(2038861721), 
        [ToIconKey(IconName.Save, 16, direct: true)] = StringResources.Lookup(2038861232), 
        [ToIconKey(IconName.Save, 20, direct: true)] = StringResources.Lookup(2038862688), 
        [ToIconKey(IconName.SaveCopy, 20, direct: false)] = StringResources.Lookup(2038862089), 
        [ToIconKey(IconName.SaveCopy, 20, direct: true)] = StringResources.Lookup(2038863616), 
        [ToIconKey(IconName.Globe, 16, direct: false)] = StringResources.Lookup(2038863049), 
        [ToIconKey(IconName.Globe, 20, direct: false)] = StringResources.Lookup(2038863900), 
        [ToIconKey(IconName.Globe, 16, direct: true)] = StringResources.Lookup(2038865768), 
        [ToIconKey(IconName.Globe, 20, direct: true)] = StringResources.Lookup(2038866656), 
        [ToIconKey(IconName.History, 16, direct: false)] = StringResources.Lookup(2038867673), 
        [ToIconKey(IconName.History, 20, direct: false)] = StringResources.Lookup(2038867230), 
        [ToIconKey(IconName.History, 16, direct: true)] = StringResources.Lookup(2038868884), 
        [ToIconKey(IconName.History, 20, direct: true)] = StringResources.Lookup(2038868474), 
        [ToIconKey(IconName.FolderSearch, 16, direct: false)] = StringResources.Lookup(2038869121), 
        [ToIconKey(IconName.FolderSearch, 20, direct: false)] = StringResources.Lookup(2038870927), 
        [ToIconKey(IconName.FolderSearch, 16, direct: true)] = StringResources.Lookup(2038871667), 
        [ToIconKey(IconName.FolderSearch, 20, direct: true)] = StringResources.Lookup(2038871330), 
        [ToIconKey(IconName.AddCircle, 16, direct: false)] = StringResources.Lookup(2038873058), 
        [ToIconKey(IconName.AddCircle, 20, direct: false)] = StringResources.Lookup(2038872401), 
        [ToIconKey(IconName.AddCircle, 16, direct: true)] = StringResources.Lookup(2038873768), 
        [ToIconKey(IconName.AddCircle, 20, direct: true)] = StringResources.Lookup(2038874062), 
        [ToIconKey(IconName.ArrowUp, 16, direct: false)] = StringResources.Lookup(2038873318), 
        [ToIconKey(IconName.ArrowUp, 20, direct: false)] = StringResources.Lookup(2038874629), 
        [ToIconKey(IconName.ArrowUp, 16, direct: true)] = StringResources.Lookup(2038874919), 
        [ToIconKey(IconName.ArrowUp, 20, direct: true)] = StringResources.Lookup(2038874236), 
        [ToIconKey(IconName.ArrowDown, 16, direct: false)] = StringResources.Lookup(2038874590), 
        [ToIconKey(IconName.ArrowDown, 20, direct: false)] = StringResources.Lookup(2038875924), 
        [ToIconKey(IconName.ArrowDown, 16, direct: true)] = StringResources.Lookup(2038875230), 
        [ToIconKey(IconName.ArrowDown, 20, direct: true)] = StringResources.Lookup(2038875511), 
        [ToIconKey(IconName.Color, 16, direct: false)] = StringResources.Lookup(2038876867), 
        [ToIconKey(IconName.Color, 20, direct: false)] = StringResources.Lookup(2038876625), 
        [ToIconKey(IconName.Color, 16, direct: true)] = StringResources.Lookup(2038878770), 
        [ToIconKey(IconName.Color, 20, direct: true)] = StringResources.Lookup(2038878352), 
        [ToIconKey(IconName.Document, 16, direct: false)] = StringResources.Lookup(2038880137), 
        [ToIconKey(IconName.Document, 20, direct: false)] = StringResources.Lookup(2038879464), 
        [ToIconKey(IconName.Document, 16, direct: true)] = StringResources.Lookup(2038880893), 
        [ToIconKey(IconName.Document, 20, direct: true)] = StringResources.Lookup(2038881085), 
        [ToIconKey(IconName.DocumentPdf, 16, direct: false)] = StringResources.Lookup(2038881267), 
        [ToIconKey(IconName.DocumentPdf, 20, direct: false)] = StringResources.Lookup(2038882032), 
        [ToIconKey(IconName.DocumentPdf, 16, direct: true)] = StringResources.Lookup(2038882916), 
        [ToIconKey(IconName.DocumentPdf, 20, direct: true)] = StringResources.Lookup(2038882722), 
        [ToIconKey(IconName.DocumentTable, 16, direct: false)] = StringResources.Lookup(2038883617), 
        [ToIconKey(IconName.DocumentTable, 20, direct: false)] = StringResources.Lookup(2038885279), 
        [ToIconKey(IconName.DocumentTable, 16, direct: true)] = StringResources.Lookup(2038884771), 
        [ToIconKey(IconName.DocumentTable, 20, direct: true)] = StringResources.Lookup(2038886242), 
        [ToIconKey(IconName.SlideText, 16, direct: false)] = StringResources.Lookup(2038885673), 
        [ToIconKey(IconName.SlideText, 20, direct: false)] = StringResources.Lookup(2038887155), 
        [ToIconKey(IconName.SlideText, 16, direct: true)] = StringResources.Lookup(2038886619), 
        [ToIconKey(IconName.SlideText, 20, direct: true)] = StringResources.Lookup(2038887937), 
        [ToIconKey(IconName.Image, 16, direct: false)] = StringResources.Lookup(2038888324), 
        [ToIconKey(IconName.Image, 20, direct: false)] = StringResources.Lookup(2038887790), 
        [ToIconKey(IconName.Image, 16, direct: true)] = StringResources.Lookup(2038889325), 
        [ToIconKey(IconName.Image, 20, direct: true)] = StringResources.Lookup(2038888712), 
        [ToIconKey(IconName.Mail, 16, direct: false)] = StringResources.Lookup(2038890112), 
        [ToIconKey(IconName.Mail, 20, direct: false)] = StringResources.Lookup(2038890473), 
        [ToIconKey(IconName.Mail, 16, direct: true)] = StringResources.Lookup(2038889762), 
        [ToIconKey(IconName.Mail, 20, direct: true)] = StringResources.Lookup(2038759952), 
        [ToIconKey(IconName.Code, 16, direct: false)] = StringResources.Lookup(2038760223), 
        [ToIconKey(IconName.Code, 20, direct: false)] = StringResources.Lookup(2038759654), 
        [ToIconKey(IconName.Code, 16, direct: true)] = StringResources.Lookup(2038761233), 
        [ToIconKey(IconName.Code, 20, direct: true)] = StringResources.Lookup(2038760765)
    };

    /// <summary>
    /// Packs name, size and flag into one int: the name's integer value times 100 plus the size,
    /// then doubled, plus 1 when direct is true. For a name whose value is 5, size 20 and direct
    /// true give (5*100+20)*2+1 = 1041, and direct false gives 1040. Size 16 gives 1032 and 1033.
    /// Keys are distinct for any name value as long as size stays within 0 to 99. Outside that
    /// range keys collide: value 1 with size 0 and value 0 with size 100 both give 200.
    /// </summary>
    internal static int ToIconKey(IconName iconName, int size, bool direct)
    {
        // The low bit carries the direct flag, so a key is odd exactly when direct is true.
        // Halving the key recovers name*100+size: 1041/2 = 520, and 520/100 = 5 and 520%100 = 20.
        // A name value above about ten million makes the multiplication overflow int, and under
        // the default unchecked arithmetic it wraps silently.
        return ((int)iconName * 100 + size) * 2 + (direct ? 1 : 0);
    }
}
