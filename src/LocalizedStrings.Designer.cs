[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed partial class LocalizedStrings {

    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal LocalizedStrings() {
    }

    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if ((resourceMan == null)) {
            resourceMan = new global::System.Resources.ResourceManager(StringTable.Get(2071006903), typeof(LocalizedStrings).Assembly);
        }
        return resourceMan;
    }

    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }

    internal static void SetCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }

    internal static string Arrow() {
        return GetResourceManager().GetString(StringTable.Get(2071006906), resourceCulture);
    }

    internal static string arrowlLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071006934), resourceCulture);
    }

    internal static string arrowR() {
        return GetResourceManager().GetString(StringTable.Get(2071006915), resourceCulture);
    }

    internal static string arrowRLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071006975), resourceCulture);
    }

    internal static string arrowU() {
        return GetResourceManager().GetString(StringTable.Get(2071006954), resourceCulture);
    }

    internal static string arrowULarge() {
        return GetResourceManager().GetString(StringTable.Get(2071006724), resourceCulture);
    }

    internal static string arrowul() {
        return GetResourceManager().GetString(StringTable.Get(2071006773), resourceCulture);
    }

    internal static string Back() {
        return GetResourceManager().GetString(StringTable.Get(2071006753), resourceCulture);
    }

    internal static string BarAdd() {
        return GetResourceManager().GetString(StringTable.Get(2071006790), resourceCulture);
    }

    internal static string BarBlack() {
        return GetResourceManager().GetString(StringTable.Get(2071006842), resourceCulture);
    }

    internal static string BarClear() {
        return GetResourceManager().GetString(StringTable.Get(2071007125), resourceCulture);
    }

    internal static string BarEdit() {
        return GetResourceManager().GetString(StringTable.Get(2071007116), resourceCulture);
    }

    internal static string BarEdit2() {
        return GetResourceManager().GetString(StringTable.Get(2071007164), resourceCulture);
    }

    internal static string BarExit() {
        return GetResourceManager().GetString(StringTable.Get(2071007148), resourceCulture);
    }

    internal static string BarExit2() {
        return GetResourceManager().GetString(StringTable.Get(2071007196), resourceCulture);
    }

    internal static string BarImport() {
        return GetResourceManager().GetString(StringTable.Get(2071007182), resourceCulture);
    }

    internal static string BarImportExtract() {
        return GetResourceManager().GetString(StringTable.Get(2071007231), resourceCulture);
    }

    internal static string BarInjection() {
        return GetResourceManager().GetString(StringTable.Get(2071007215), resourceCulture);
    }

    internal static string BarOpt() {
        return GetResourceManager().GetString(StringTable.Get(2071007006), resourceCulture);
    }

    internal static string BarOpt2() {
        return GetResourceManager().GetString(StringTable.Get(2071006986), resourceCulture);
    }

    internal static string BarOpt3() {
        return GetResourceManager().GetString(StringTable.Get(2071007034), resourceCulture);
    }

    internal static string BarPalette() {
        return GetResourceManager().GetString(StringTable.Get(2071007056), resourceCulture);
    }

    internal static string BarPatch() {
        return GetResourceManager().GetString(StringTable.Get(2071007049), resourceCulture);
    }

    internal static string BarRedo() {
        return GetResourceManager().GetString(StringTable.Get(2071007098), resourceCulture);
    }

    internal static string BarRepack() {
        return GetResourceManager().GetString(StringTable.Get(2071005334), resourceCulture);
    }

    internal static string BarRepackFolder2() {
        return GetResourceManager().GetString(StringTable.Get(2071005318), resourceCulture);
    }

    internal static string BarRepackFolder3() {
        return GetResourceManager().GetString(StringTable.Get(2071005360), resourceCulture);
    }

    internal static string BarRepackFolder4() {
        return GetResourceManager().GetString(StringTable.Get(2071005347), resourceCulture);
    }

    internal static string BarRepackFolder5() {
        return GetResourceManager().GetString(StringTable.Get(2071005400), resourceCulture);
    }

    internal static string BarRepackFolder6() {
        return GetResourceManager().GetString(StringTable.Get(2071005384), resourceCulture);
    }

    internal static string BarRepackFolder7() {
        return GetResourceManager().GetString(StringTable.Get(2071005434), resourceCulture);
    }

    internal static string BarRepackFolder8() {
        return GetResourceManager().GetString(StringTable.Get(2071005418), resourceCulture);
    }

    internal static string BarRepackLmb() {
        return GetResourceManager().GetString(StringTable.Get(2071005210), resourceCulture);
    }

    internal static string BarRepackSmc() {
        return GetResourceManager().GetString(StringTable.Get(2071005194), resourceCulture);
    }

    internal static string BarRepackTim() {
        return GetResourceManager().GetString(StringTable.Get(2071005241), resourceCulture);
    }

    internal static string BarRepackTim2() {
        return GetResourceManager().GetString(StringTable.Get(2071005225), resourceCulture);
    }

    internal static string BarReplaceFiles() {
        return GetResourceManager().GetString(StringTable.Get(2071005274), resourceCulture);
    }

    internal static string BarSave() {
        return GetResourceManager().GetString(StringTable.Get(2071005308), resourceCulture);
    }

    internal static string BarSaveBin() {
        return GetResourceManager().GetString(StringTable.Get(2071005290), resourceCulture);
    }

    internal static string BarSrip() {
        return GetResourceManager().GetString(StringTable.Get(2071005575), resourceCulture);
    }

    internal static string BarSrip1() {
        return GetResourceManager().GetString(StringTable.Get(2071005623), resourceCulture);
    }

    internal static string BarStrip2() {
        return GetResourceManager().GetString(StringTable.Get(2071005603), resourceCulture);
    }

    internal static string BarStrip3() {
        return GetResourceManager().GetString(StringTable.Get(2071005651), resourceCulture);
    }

    internal static string BarStrip4() {
        return GetResourceManager().GetString(StringTable.Get(2071005635), resourceCulture);
    }

    internal static string BarStrip5() {
        return GetResourceManager().GetString(StringTable.Get(2071005694), resourceCulture);
    }

    internal static string BarStrip6() {
        return GetResourceManager().GetString(StringTable.Get(2071005673), resourceCulture);
    }

    internal static string BarStrip7() {
        return GetResourceManager().GetString(StringTable.Get(2071005467), resourceCulture);
    }

    internal static string BarStrip8() {
        return GetResourceManager().GetString(StringTable.Get(2071005450), resourceCulture);
    }

    internal static string BarStripLmb() {
        return GetResourceManager().GetString(StringTable.Get(2071005479), resourceCulture);
    }

    internal static string BarStripSmc() {
        return GetResourceManager().GetString(StringTable.Get(2071005534), resourceCulture);
    }

    internal static string BarStripTim() {
        return GetResourceManager().GetString(StringTable.Get(2071005512), resourceCulture);
    }

    internal static string BarTrash() {
        return GetResourceManager().GetString(StringTable.Get(2071005563), resourceCulture);
    }

    internal static string BarUndo() {
        return GetResourceManager().GetString(StringTable.Get(2071005841), resourceCulture);
    }

    internal static string BarUpdate() {
        return GetResourceManager().GetString(StringTable.Get(2071005824), resourceCulture);
    }

    internal static string BarView() {
        return GetResourceManager().GetString(StringTable.Get(2071005887), resourceCulture);
    }

    internal static string BarView2() {
        return GetResourceManager().GetString(StringTable.Get(2071005910), resourceCulture);
    }

    internal static string BarView3() {
        return GetResourceManager().GetString(StringTable.Get(2071005900), resourceCulture);
    }

    internal static string bgImg() {
        return GetResourceManager().GetString(StringTable.Get(2071005951), resourceCulture);
    }

    internal static string BGround() {
        return GetResourceManager().GetString(StringTable.Get(2071005931), resourceCulture);
    }

    internal static string CheckboxFalse() {
        return GetResourceManager().GetString(StringTable.Get(2071005703), resourceCulture);
    }

    internal static string ChecboxTrue() {
        return GetResourceManager().GetString(StringTable.Get(2071005756), resourceCulture);
    }

    internal static string Config() {
        return GetResourceManager().GetString(StringTable.Get(2071005743), resourceCulture);
    }

    internal static string ConfigBox() {
        return GetResourceManager().GetString(StringTable.Get(2071005785), resourceCulture);
    }

    internal static string Continue() {
        return GetResourceManager().GetString(StringTable.Get(2071005815), resourceCulture);
    }

    internal static string Continue_Arrow() {
        return GetResourceManager().GetString(StringTable.Get(2071005801), resourceCulture);
    }

    internal static string DeleteButton() {
        return GetResourceManager().GetString(StringTable.Get(2071006086), resourceCulture);
    }

    internal static string DIALOGUE() {
        return GetResourceManager().GetString(StringTable.Get(2071006129), resourceCulture);
    }

    internal static string dialogue2() {
        return GetResourceManager().GetString(StringTable.Get(2071006126), resourceCulture);
    }

    internal static string dialogueFrame() {
        return GetResourceManager().GetString(StringTable.Get(2071006175), resourceCulture);
    }

    internal static string DialogLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071006154), resourceCulture);
    }

    internal static string dialogLargeH() {
        return GetResourceManager().GetString(StringTable.Get(2071006201), resourceCulture);
    }

    internal static string DriveFile() {
        return GetResourceManager().GetString(StringTable.Get(2071005975), resourceCulture);
    }

    internal static string DriveFolder() {
        return GetResourceManager().GetString(StringTable.Get(2071005954), resourceCulture);
    }

    internal static string down() {
        return GetResourceManager().GetString(StringTable.Get(2071006012), resourceCulture);
    }

    internal static string downLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071006037), resourceCulture);
    }

    internal static string downward() {
        return GetResourceManager().GetString(StringTable.Get(2071006019), resourceCulture);
    }

    internal static string downwardLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071006078), resourceCulture);
    }

    internal static string ExportImage() {
        return GetResourceManager().GetString(StringTable.Get(2071008405), resourceCulture);
    }

    internal static string ExportImage2() {
        return GetResourceManager().GetString(StringTable.Get(2071008384), resourceCulture);
    }

    internal static string ExportImage3() {
        return GetResourceManager().GetString(StringTable.Get(2071008446), resourceCulture);
    }

    internal static string ExportImage5() {
        return GetResourceManager().GetString(StringTable.Get(2071008470), resourceCulture);
    }

    internal static string ExportImage6() {
        return GetResourceManager().GetString(StringTable.Get(2071008458), resourceCulture);
    }

    internal static string ExportImage7() {
        return GetResourceManager().GetString(StringTable.Get(2071008480), resourceCulture);
    }

    internal static string File() {
        return GetResourceManager().GetString(StringTable.Get(2071008274), resourceCulture);
    }

    internal static string Fileman() {
        return GetResourceManager().GetString(StringTable.Get(2071008265), resourceCulture);
    }

    internal static string FileManager() {
        return GetResourceManager().GetString(StringTable.Get(2071008288), resourceCulture);
    }

    internal static string FilesSelected() {
        return GetResourceManager().GetString(StringTable.Get(2071008350), resourceCulture);
    }

    internal static string FileToolbox() {
        return GetResourceManager().GetString(StringTable.Get(2071008380), resourceCulture);
    }

    internal static string FileToolbox2() {
        return GetResourceManager().GetString(StringTable.Get(2071008361), resourceCulture);
    }

    internal static string Folder2() {
        return GetResourceManager().GetString(StringTable.Get(2071008666), resourceCulture);
    }

    internal static string FolderPcsx() {
        return GetResourceManager().GetString(StringTable.Get(2071008695), resourceCulture);
    }

    internal static string FolderPcsx2() {
        return GetResourceManager().GetString(StringTable.Get(2071008681), resourceCulture);
    }

    internal static string FolderPcsx3() {
        return GetResourceManager().GetString(StringTable.Get(2071008711), resourceCulture);
    }

    internal static string FolderPcsx4() {
        return GetResourceManager().GetString(StringTable.Get(2071008766), resourceCulture);
    }

    internal static string FolderPcsx5() {
        return GetResourceManager().GetString(StringTable.Get(2071008747), resourceCulture);
    }

    internal static string Form() {
        return GetResourceManager().GetString(StringTable.Get(2071008518), resourceCulture);
    }

    internal static string FormLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071008563), resourceCulture);
    }

    internal static string FormLargeH() {
        return GetResourceManager().GetString(StringTable.Get(2071008557), resourceCulture);
    }

    internal static string FrameLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071008581), resourceCulture);
    }

    internal static string FrameLargeH() {
        return GetResourceManager().GetString(StringTable.Get(2071008625), resourceCulture);
    }

    internal static string FrameLargeW() {
        return GetResourceManager().GetString(StringTable.Get(2071008611), resourceCulture);
    }

    internal static string gameLogo() {
        return GetResourceManager().GetString(StringTable.Get(2071008926), resourceCulture);
    }

    internal static string Hyperlink() {
        return GetResourceManager().GetString(StringTable.Get(2071008904), resourceCulture);
    }

    internal static string Hyperlink1() {
        return GetResourceManager().GetString(StringTable.Get(2071008955), resourceCulture);
    }

    internal static string Hyperlink2() {
        return GetResourceManager().GetString(StringTable.Get(2071008981), resourceCulture);
    }

    internal static string HyperlinkLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071008974), resourceCulture);
    }

    internal static string HyperlinkLargeH() {
        return GetResourceManager().GetString(StringTable.Get(2071008995), resourceCulture);
    }

    internal static string Images() {
        return GetResourceManager().GetString(StringTable.Get(2071008775), resourceCulture);
    }

    internal static string ImagesSelected() {
        return GetResourceManager().GetString(StringTable.Get(2071008831), resourceCulture);
    }

    internal static string importImage() {
        return GetResourceManager().GetString(StringTable.Get(2071008852), resourceCulture);
    }

    internal static string importImage1() {
        return GetResourceManager().GetString(StringTable.Get(2071008832), resourceCulture);
    }

    internal static string importImage2() {
        return GetResourceManager().GetString(StringTable.Get(2071008895), resourceCulture);
    }

    internal static string importImage3() {
        return GetResourceManager().GetString(StringTable.Get(2071008873), resourceCulture);
    }

    internal static string IMPORTIND() {
        return GetResourceManager().GetString(StringTable.Get(2071009177), resourceCulture);
    }

    internal static string InjectButton() {
        return GetResourceManager().GetString(StringTable.Get(2071009162), resourceCulture);
    }

    internal static string instructn() {
        return GetResourceManager().GetString(StringTable.Get(2071009190), resourceCulture);
    }

    internal static string InstructSection2() {
        return GetResourceManager().GetString(StringTable.Get(2071009239), resourceCulture);
    }

    internal static string Invert() {
        return GetResourceManager().GetString(StringTable.Get(2071009223), resourceCulture);
    }

    internal static string Invert1() {
        return GetResourceManager().GetString(StringTable.Get(2071009267), resourceCulture);
    }

    internal static string Invert2() {
        return GetResourceManager().GetString(StringTable.Get(2071009259), resourceCulture);
    }

    internal static string left() {
        return GetResourceManager().GetString(StringTable.Get(2071009029), resourceCulture);
    }

    internal static string Left2() {
        return GetResourceManager().GetString(StringTable.Get(2071009073), resourceCulture);
    }

    internal static string leftArrow() {
        return GetResourceManager().GetString(StringTable.Get(2071009069), resourceCulture);
    }

    internal static string LeftArrowLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071009112), resourceCulture);
    }

    internal static string leftArrowLargeH() {
        return GetResourceManager().GetString(StringTable.Get(2071009140), resourceCulture);
    }

    internal static string LeftArrowLargeW() {
        return GetResourceManager().GetString(StringTable.Get(2071009120), resourceCulture);
    }

    internal static string line01() {
        return GetResourceManager().GetString(StringTable.Get(2071007389), resourceCulture);
    }

    internal static string line02() {
        return GetResourceManager().GetString(StringTable.Get(2071007371), resourceCulture);
    }

    internal static string line03() {
        return GetResourceManager().GetString(StringTable.Get(2071007392), resourceCulture);
    }

    internal static string line04() {
        return GetResourceManager().GetString(StringTable.Get(2071007452), resourceCulture);
    }

    internal static string line05() {
        return GetResourceManager().GetString(StringTable.Get(2071007432), resourceCulture);
    }

    internal static string line06() {
        return GetResourceManager().GetString(StringTable.Get(2071007460), resourceCulture);
    }

    internal static string LIX1() {
        return GetResourceManager().GetString(StringTable.Get(2071007262), resourceCulture);
    }

    internal static string LIX2() {
        return GetResourceManager().GetString(StringTable.Get(2071007284), resourceCulture);
    }

    internal static string LIX3() {
        return GetResourceManager().GetString(StringTable.Get(2071007264), resourceCulture);
    }

    internal static string LIX4() {
        return GetResourceManager().GetString(StringTable.Get(2071007301), resourceCulture);
    }

    internal static string LIX5() {
        return GetResourceManager().GetString(StringTable.Get(2071007341), resourceCulture);
    }

    internal static string MapHistory() {
        return GetResourceManager().GetString(StringTable.Get(2071007669), resourceCulture);
    }

    internal static string MapHistory2() {
        return GetResourceManager().GetString(StringTable.Get(2071007709), resourceCulture);
    }

    internal static string MapHistory3() {
        return GetResourceManager().GetString(StringTable.Get(2071007742), resourceCulture);
    }

    internal static string MapHistoryH() {
        return GetResourceManager().GetString(StringTable.Get(2071007512), resourceCulture);
    }

    internal static string MapHistoryH2() {
        return GetResourceManager().GetString(StringTable.Get(2071007551), resourceCulture);
    }

    internal static string MapHistoryH3() {
        return GetResourceManager().GetString(StringTable.Get(2071007529), resourceCulture);
    }

    internal static string MapHistoryH4() {
        return GetResourceManager().GetString(StringTable.Get(2071007559), resourceCulture);
    }

    internal static string MapHistoryH5() {
        return GetResourceManager().GetString(StringTable.Get(2071007603), resourceCulture);
    }

    internal static string MapHistoryL() {
        return GetResourceManager().GetString(StringTable.Get(2071007893), resourceCulture);
    }

    internal static string MapHistoryL2() {
        return GetResourceManager().GetString(StringTable.Get(2071007874), resourceCulture);
    }

    internal static string MapHistoryL3() {
        return GetResourceManager().GetString(StringTable.Get(2071007929), resourceCulture);
    }

    internal static string MapHistoryLH() {
        return GetResourceManager().GetString(StringTable.Get(2071007958), resourceCulture);
    }

    internal static string MapHistoryLH2() {
        return GetResourceManager().GetString(StringTable.Get(2071007951), resourceCulture);
    }

    internal static string MapHistoryLH3() {
        return GetResourceManager().GetString(StringTable.Get(2071007970), resourceCulture);
    }

    internal static string MapHistoryLL1() {
        return GetResourceManager().GetString(StringTable.Get(2071007749), resourceCulture);
    }

    internal static string MapHistoryLL2() {
        return GetResourceManager().GetString(StringTable.Get(2071007800), resourceCulture);
    }

    internal static string MapHistoryLL3() {
        return GetResourceManager().GetString(StringTable.Get(2071007826), resourceCulture);
    }

    internal static string MapHistoryLL4() {
        return GetResourceManager().GetString(StringTable.Get(2071007860), resourceCulture);
    }

    internal static string MapHistoryLL5() {
        return GetResourceManager().GetString(StringTable.Get(2071007854), resourceCulture);
    }

    internal static string MapHistoryW() {
        return GetResourceManager().GetString(StringTable.Get(2071008130), resourceCulture);
    }

    internal static string MapHistoryW2() {
        return GetResourceManager().GetString(StringTable.Get(2071008164), resourceCulture);
    }

    internal static string MapHistoryW3() {
        return GetResourceManager().GetString(StringTable.Get(2071008211), resourceCulture);
    }

    internal static string MapHistoryW4() {
        return GetResourceManager().GetString(StringTable.Get(2071008201), resourceCulture);
    }

    internal static string MapHistoryW5() {
        return GetResourceManager().GetString(StringTable.Get(2071008226), resourceCulture);
    }

    internal static string MapHistoryWH1() {
        return GetResourceManager().GetString(StringTable.Get(2071008027), resourceCulture);
    }

    internal static string MapHistoryWH2() {
        return GetResourceManager().GetString(StringTable.Get(2071008061), resourceCulture);
    }

    internal static string MapHistoryWH3() {
        return GetResourceManager().GetString(StringTable.Get(2071008080), resourceCulture);
    }

    internal static string MapHistoryWH4() {
        return GetResourceManager().GetString(StringTable.Get(2071008073), resourceCulture);
    }

    internal static string MapHistoryWH5() {
        return GetResourceManager().GetString(StringTable.Get(2071008097), resourceCulture);
    }

    internal static string Mask() {
        return GetResourceManager().GetString(StringTable.Get(2071010457), resourceCulture);
    }

    internal static string Mask2() {
        return GetResourceManager().GetString(StringTable.Get(2071010482), resourceCulture);
    }

    internal static string Memcard() {
        return GetResourceManager().GetString(StringTable.Get(2071010474), resourceCulture);
    }

    internal static string Memcard2() {
        return GetResourceManager().GetString(StringTable.Get(2071010511), resourceCulture);
    }

    internal static string MemcardMax() {
        return GetResourceManager().GetString(StringTable.Get(2071010535), resourceCulture);
    }

    internal static string MouseDrag() {
        return GetResourceManager().GetString(StringTable.Get(2071010329), resourceCulture);
    }

    internal static string MouseDrag1() {
        return GetResourceManager().GetString(StringTable.Get(2071010355), resourceCulture);
    }

    internal static string MouseDrag2() {
        return GetResourceManager().GetString(StringTable.Get(2071010389), resourceCulture);
    }

    internal static string MouseDrag3() {
        return GetResourceManager().GetString(StringTable.Get(2071010382), resourceCulture);
    }

    internal static string MouseDrag4() {
        return GetResourceManager().GetString(StringTable.Get(2071010427), resourceCulture);
    }

    internal static string Next() {
        return GetResourceManager().GetString(StringTable.Get(2071010717), resourceCulture);
    }

    internal static string NextArrow() {
        return GetResourceManager().GetString(StringTable.Get(2071010737), resourceCulture);
    }

    internal static string NextArrowLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071010731), resourceCulture);
    }

    internal static string NextArrowLarge1() {
        return GetResourceManager().GetString(StringTable.Get(2071010767), resourceCulture);
    }

    internal static string NextToo() {
        return GetResourceManager().GetString(StringTable.Get(2071010785), resourceCulture);
    }

    internal static string NO_DATA() {
        return GetResourceManager().GetString(StringTable.Get(2071010591), resourceCulture);
    }

    internal static string NODATA1() {
        return GetResourceManager().GetString(StringTable.Get(2071010608), resourceCulture);
    }

    internal static string NODATA2() {
        return GetResourceManager().GetString(StringTable.Get(2071010602), resourceCulture);
    }

    internal static string NODATA3() {
        return GetResourceManager().GetString(StringTable.Get(2071010637), resourceCulture);
    }

    internal static string NoMap() {
        return GetResourceManager().GetString(StringTable.Get(2071010663), resourceCulture);
    }

    internal static string Okay() {
        return GetResourceManager().GetString(StringTable.Get(2071010969), resourceCulture);
    }

    internal static string One() {
        return GetResourceManager().GetString(StringTable.Get(2071010993), resourceCulture);
    }

    internal static string Packing() {
        return GetResourceManager().GetString(StringTable.Get(2071010991), resourceCulture);
    }

    internal static string PaletteLut() {
        return GetResourceManager().GetString(StringTable.Get(2071011013), resourceCulture);
    }

    internal static string Pixel_Icon_232324() {
        return GetResourceManager().GetString(StringTable.Get(2071011059), resourceCulture);
    }

    internal static string Probe() {
        return GetResourceManager().GetString(StringTable.Get(2071010837), resourceCulture);
    }

    internal static string Probe1() {
        return GetResourceManager().GetString(StringTable.Get(2071010831), resourceCulture);
    }

    internal static string Probe2() {
        return GetResourceManager().GetString(StringTable.Get(2071010875), resourceCulture);
    }

    internal static string PropsView() {
        return GetResourceManager().GetString(StringTable.Get(2071010902), resourceCulture);
    }

    internal static string PropsView2() {
        return GetResourceManager().GetString(StringTable.Get(2071010886), resourceCulture);
    }

    internal static string PropsView3() {
        return GetResourceManager().GetString(StringTable.Get(2071010928), resourceCulture);
    }

    internal static string PropsView4() {
        return GetResourceManager().GetString(StringTable.Get(2071010914), resourceCulture);
    }

    internal static string radioFalse() {
        return GetResourceManager().GetString(StringTable.Get(2071011228), resourceCulture);
    }

    internal static string radioTrue() {
        return GetResourceManager().GetString(StringTable.Get(2071011214), resourceCulture);
    }

    internal static string RCIconMask() {
        return GetResourceManager().GetString(StringTable.Get(2071011257), resourceCulture);
    }

    internal static string RCIconMask2() {
        return GetResourceManager().GetString(StringTable.Get(2071011285), resourceCulture);
    }

    internal static string RCIconMask3() {
        return GetResourceManager().GetString(StringTable.Get(2071011270), resourceCulture);
    }

    internal static string RCIconMask4() {
        return GetResourceManager().GetString(StringTable.Get(2071011314), resourceCulture);
    }

    internal static string RCIconMask5() {
        return GetResourceManager().GetString(StringTable.Get(2071011308), resourceCulture);
    }

    internal static string RCIconNewOne() {
        return GetResourceManager().GetString(StringTable.Get(2071011102), resourceCulture);
    }

    internal static string RCIconNewOne2() {
        return GetResourceManager().GetString(StringTable.Get(2071011081), resourceCulture);
    }

    internal static string RCIconNewOne3() {
        return GetResourceManager().GetString(StringTable.Get(2071011109), resourceCulture);
    }

    internal static string RCICONNEWONE4() {
        return GetResourceManager().GetString(StringTable.Get(2071011159), resourceCulture);
    }

    internal static string RCIconNewOne5() {
        return GetResourceManager().GetString(StringTable.Get(2071011148), resourceCulture);
    }

    internal static string RCIconNewOneHover() {
        return GetResourceManager().GetString(StringTable.Get(2071011199), resourceCulture);
    }

    internal static string RCIconNewOneHover5() {
        return GetResourceManager().GetString(StringTable.Get(2071011177), resourceCulture);
    }

    internal static string read() {
        return GetResourceManager().GetString(StringTable.Get(2071009412), resourceCulture);
    }

    internal static string READChunk() {
        return GetResourceManager().GetString(StringTable.Get(2071009462), resourceCulture);
    }

    internal static string RED1WX0LARGE() {
        return GetResourceManager().GetString(StringTable.Get(2071009440), resourceCulture);
    }

    internal static string RED1WX0SML() {
        return GetResourceManager().GetString(StringTable.Get(2071009503), resourceCulture);
    }

    internal static string RED1WX0SMLTWO() {
        return GetResourceManager().GetString(StringTable.Get(2071009481), resourceCulture);
    }

    internal static string REDWX() {
        return GetResourceManager().GetString(StringTable.Get(2071009530), resourceCulture);
    }

    internal static string reload() {
        return GetResourceManager().GetString(StringTable.Get(2071009515), resourceCulture);
    }

    internal static string REPACKDATAMASK() {
        return GetResourceManager().GetString(StringTable.Get(2071009305), resourceCulture);
    }

    internal static string right() {
        return GetResourceManager().GetString(StringTable.Get(2071009328), resourceCulture);
    }

    internal static string right_Large() {
        return GetResourceManager().GetString(StringTable.Get(2071009321), resourceCulture);
    }

    internal static string right_LargeTWO() {
        return GetResourceManager().GetString(StringTable.Get(2071009347), resourceCulture);
    }

    internal static string right_TWO() {
        return GetResourceManager().GetString(StringTable.Get(2071009376), resourceCulture);
    }

    internal static string RIGHTONE() {
        return GetResourceManager().GetString(StringTable.Get(2071009694), resourceCulture);
    }

    internal static string RIGHTTWO() {
        return GetResourceManager().GetString(StringTable.Get(2071009717), resourceCulture);
    }

    internal static string RIGHTTWOHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071009708), resourceCulture);
    }

    internal static string RIGHTTWOSMLW() {
        return GetResourceManager().GetString(StringTable.Get(2071009759), resourceCulture);
    }

    internal static string RIGHTTWOSMLWHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071009737), resourceCulture);
    }

    internal static string RIGHTTWOSML() {
        return GetResourceManager().GetString(StringTable.Get(2071009787), resourceCulture);
    }

    internal static string RIGHTTWOSMLHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071009559), resourceCulture);
    }

    internal static string RIGHTTWOSMLH() {
        return GetResourceManager().GetString(StringTable.Get(2071009551), resourceCulture);
    }

    internal static string RIGHTWOSMLH() {
        return GetResourceManager().GetString(StringTable.Get(2071009568), resourceCulture);
    }

    internal static string rightwx() {
        return GetResourceManager().GetString(StringTable.Get(2071009606), resourceCulture);
    }

    internal static string rightwx1() {
        return GetResourceManager().GetString(StringTable.Get(2071009661), resourceCulture);
    }

    internal static string RIM() {
        return GetResourceManager().GetString(StringTable.Get(2071009941), resourceCulture);
    }

    internal static string RIM1() {
        return GetResourceManager().GetString(StringTable.Get(2071009923), resourceCulture);
    }

    internal static string RIM2() {
        return GetResourceManager().GetString(StringTable.Get(2071009979), resourceCulture);
    }

    internal static string RIM3() {
        return GetResourceManager().GetString(StringTable.Get(2071010000), resourceCulture);
    }

    internal static string RIM4() {
        return GetResourceManager().GetString(StringTable.Get(2071009986), resourceCulture);
    }

    internal static string RIM5() {
        return GetResourceManager().GetString(StringTable.Get(2071010042), resourceCulture);
    }

    internal static string RIMHover() {
        return GetResourceManager().GetString(StringTable.Get(2071009808), resourceCulture);
    }

    internal static string RIMHover1() {
        return GetResourceManager().GetString(StringTable.Get(2071009800), resourceCulture);
    }

    internal static string RIMHover2() {
        return GetResourceManager().GetString(StringTable.Get(2071009825), resourceCulture);
    }

    internal static string RIMHover3() {
        return GetResourceManager().GetString(StringTable.Get(2071009887), resourceCulture);
    }

    internal static string RIMHover4() {
        return GetResourceManager().GetString(StringTable.Get(2071009909), resourceCulture);
    }

    internal static string RIMHover5() {
        return GetResourceManager().GetString(StringTable.Get(2071009896), resourceCulture);
    }

    internal static string RIMone() {
        return GetResourceManager().GetString(StringTable.Get(2071010179), resourceCulture);
    }

    internal static string RIMone1() {
        return GetResourceManager().GetString(StringTable.Get(2071010234), resourceCulture);
    }

    internal static string RIMone2() {
        return GetResourceManager().GetString(StringTable.Get(2071010259), resourceCulture);
    }

    internal static string RIMone3() {
        return GetResourceManager().GetString(StringTable.Get(2071010295), resourceCulture);
    }

    internal static string RIMone4() {
        return GetResourceManager().GetString(StringTable.Get(2071010282), resourceCulture);
    }

    internal static string RIMOne5() {
        return GetResourceManager().GetString(StringTable.Get(2071010056), resourceCulture);
    }

    internal static string RIMOneHover() {
        return GetResourceManager().GetString(StringTable.Get(2071010087), resourceCulture);
    }

    internal static string RIMOneHover1() {
        return GetResourceManager().GetString(StringTable.Get(2071010137), resourceCulture);
    }

    internal static string RIMOneHover5() {
        return GetResourceManager().GetString(StringTable.Get(2071010161), resourceCulture);
    }

    internal static string RIMOneHovered() {
        return GetResourceManager().GetString(StringTable.Get(2071010159), resourceCulture);
    }

    internal static string RIMSml() {
        return GetResourceManager().GetString(StringTable.Get(2071012487), resourceCulture);
    }

    internal static string RIMSmlHover() {
        return GetResourceManager().GetString(StringTable.Get(2071012541), resourceCulture);
    }

    internal static string RIMSmlHover2() {
        return GetResourceManager().GetString(StringTable.Get(2071012523), resourceCulture);
    }

    internal static string RIMSmlHover3() {
        return GetResourceManager().GetString(StringTable.Get(2071012545), resourceCulture);
    }

    internal static string RIMSmlHover4() {
        return GetResourceManager().GetString(StringTable.Get(2071012607), resourceCulture);
    }

    internal static string RIMSmlOne() {
        return GetResourceManager().GetString(StringTable.Get(2071012372), resourceCulture);
    }

    internal static string RIMSmlOne1() {
        return GetResourceManager().GetString(StringTable.Get(2071012364), resourceCulture);
    }

    internal static string RIMSmlOne2() {
        return GetResourceManager().GetString(StringTable.Get(2071012388), resourceCulture);
    }

    internal static string RIMSmlOne3() {
        return GetResourceManager().GetString(StringTable.Get(2071012441), resourceCulture);
    }

    internal static string RIMSmlOne5() {
        return GetResourceManager().GetString(StringTable.Get(2071012476), resourceCulture);
    }

    internal static string RIMSmlOneHover() {
        return GetResourceManager().GetString(StringTable.Get(2071012458), resourceCulture);
    }

    internal static string RIMSmlOneHover1() {
        return GetResourceManager().GetString(StringTable.Get(2071012737), resourceCulture);
    }

    internal static string RIMSmlOneHover2() {
        return GetResourceManager().GetString(StringTable.Get(2071012772), resourceCulture);
    }

    internal static string RIMSmlOneHover3() {
        return GetResourceManager().GetString(StringTable.Get(2071012821), resourceCulture);
    }

    internal static string RIMSmlOneHover4() {
        return GetResourceManager().GetString(StringTable.Get(2071012800), resourceCulture);
    }

    internal static string RIMSmlOneHover5() {
        return GetResourceManager().GetString(StringTable.Get(2071012851), resourceCulture);
    }

    internal static string RIMSmlOneHovered() {
        return GetResourceManager().GetString(StringTable.Get(2071012834), resourceCulture);
    }

    internal static string RIMSmlTwo() {
        return GetResourceManager().GetString(StringTable.Get(2071012636), resourceCulture);
    }

    internal static string RIMSmlTwo1() {
        return GetResourceManager().GetString(StringTable.Get(2071012623), resourceCulture);
    }

    internal static string RIMSmlTwo2() {
        return GetResourceManager().GetString(StringTable.Get(2071012671), resourceCulture);
    }

    internal static string RIMSmlTwoHover() {
        return GetResourceManager().GetString(StringTable.Get(2071012692), resourceCulture);
    }

    internal static string RIMSmlTwoHover1() {
        return GetResourceManager().GetString(StringTable.Get(2071012699), resourceCulture);
    }

    internal static string RIMSmlTwoHover2() {
        return GetResourceManager().GetString(StringTable.Get(2071012727), resourceCulture);
    }

    internal static string RIMSmlTwoHover3() {
        return GetResourceManager().GetString(StringTable.Get(2071012707), resourceCulture);
    }

    internal static string RIMSmlWOne() {
        return GetResourceManager().GetString(StringTable.Get(2071013010), resourceCulture);
    }

    internal static string RIMSmlWOne1() {
        return GetResourceManager().GetString(StringTable.Get(2071012994), resourceCulture);
    }

    internal static string RIMSmlWOne2() {
        return GetResourceManager().GetString(StringTable.Get(2071013053), resourceCulture);
    }

    internal static string RIMSmlWOne3() {
        return GetResourceManager().GetString(StringTable.Get(2071013034), resourceCulture);
    }

    internal static string RIMSmlWOne4() {
        return GetResourceManager().GetString(StringTable.Get(2071013060), resourceCulture);
    }

    internal static string RIMSmlWOne5() {
        return GetResourceManager().GetString(StringTable.Get(2071013104), resourceCulture);
    }

    internal static string RIMSmlWOneHover() {
        return GetResourceManager().GetString(StringTable.Get(2071013094), resourceCulture);
    }

    internal static string RIMSmlWOneHover1() {
        return GetResourceManager().GetString(StringTable.Get(2071012886), resourceCulture);
    }

    internal static string RIMSmlWOneHover2() {
        return GetResourceManager().GetString(StringTable.Get(2071012867), resourceCulture);
    }

    internal static string RIMSmlWOneHover3() {
        return GetResourceManager().GetString(StringTable.Get(2071012924), resourceCulture);
    }

    internal static string RIMSmlWOneHover4() {
        return GetResourceManager().GetString(StringTable.Get(2071012908), resourceCulture);
    }

    internal static string RIMSmlWOneHover5() {
        return GetResourceManager().GetString(StringTable.Get(2071012959), resourceCulture);
    }

    internal static string RIMSmlWOneHovered() {
        return GetResourceManager().GetString(StringTable.Get(2071012980), resourceCulture);
    }

    internal static string RIMSmlWOneHovered1() {
        return GetResourceManager().GetString(StringTable.Get(2071012961), resourceCulture);
    }

    internal static string ROOTFOLD() {
        return GetResourceManager().GetString(StringTable.Get(2071013276), resourceCulture);
    }

    internal static string ROOTFOLD2() {
        return GetResourceManager().GetString(StringTable.Get(2071013263), resourceCulture);
    }

    internal static string ROOTFOLD3() {
        return GetResourceManager().GetString(StringTable.Get(2071013281), resourceCulture);
    }

    internal static string ROOTFOLD4() {
        return GetResourceManager().GetString(StringTable.Get(2071013341), resourceCulture);
    }

    internal static string ROOTFOLD5() {
        return GetResourceManager().GetString(StringTable.Get(2071013320), resourceCulture);
    }

    internal static string ROOTFOLD6() {
        return GetResourceManager().GetString(StringTable.Get(2071013350), resourceCulture);
    }

    internal static string ROOTHISTORY() {
        return GetResourceManager().GetString(StringTable.Get(2071013138), resourceCulture);
    }

    internal static string ROOTHISTORY2() {
        return GetResourceManager().GetString(StringTable.Get(2071013129), resourceCulture);
    }

    internal static string ROOTHISTORY3() {
        return GetResourceManager().GetString(StringTable.Get(2071013156), resourceCulture);
    }

    internal static string ROOTHISTORY4() {
        return GetResourceManager().GetString(StringTable.Get(2071013202), resourceCulture);
    }

    internal static string ROOTHISTORY5() {
        return GetResourceManager().GetString(StringTable.Get(2071013199), resourceCulture);
    }

    internal static string ROOTHISTORY6() {
        return GetResourceManager().GetString(StringTable.Get(2071013223), resourceCulture);
    }

    internal static string scriptDocument() {
        return GetResourceManager().GetString(StringTable.Get(2071011479), resourceCulture);
    }

    internal static string ScriptExport() {
        return GetResourceManager().GetString(StringTable.Get(2071011457), resourceCulture);
    }

    internal static string ScriptExport2() {
        return GetResourceManager().GetString(StringTable.Get(2071011519), resourceCulture);
    }

    internal static string ScriptExport3() {
        return GetResourceManager().GetString(StringTable.Get(2071011497), resourceCulture);
    }

    internal static string ScriptExport4() {
        return GetResourceManager().GetString(StringTable.Get(2071011527), resourceCulture);
    }

    internal static string ScriptExport5() {
        return GetResourceManager().GetString(StringTable.Get(2071011582), resourceCulture);
    }

    internal static string ScriptExport6() {
        return GetResourceManager().GetString(StringTable.Get(2071011562), resourceCulture);
    }

    internal static string Search() {
        return GetResourceManager().GetString(StringTable.Get(2071011335), resourceCulture);
    }

    internal static string Search1() {
        return GetResourceManager().GetString(StringTable.Get(2071011377), resourceCulture);
    }

    internal static string Search2() {
        return GetResourceManager().GetString(StringTable.Get(2071011369), resourceCulture);
    }

    internal static string Search3() {
        return GetResourceManager().GetString(StringTable.Get(2071011393), resourceCulture);
    }

    internal static string searchScene() {
        return GetResourceManager().GetString(StringTable.Get(2071011454), resourceCulture);
    }

    internal static string searchScene1() {
        return GetResourceManager().GetString(StringTable.Get(2071011438), resourceCulture);
    }

    internal static string selected1() {
        return GetResourceManager().GetString(StringTable.Get(2071011738), resourceCulture);
    }

    internal static string selected2() {
        return GetResourceManager().GetString(StringTable.Get(2071011762), resourceCulture);
    }

    internal static string selected3() {
        return GetResourceManager().GetString(StringTable.Get(2071011752), resourceCulture);
    }

    internal static string selected4() {
        return GetResourceManager().GetString(StringTable.Get(2071011783), resourceCulture);
    }

    internal static string Selected5() {
        return GetResourceManager().GetString(StringTable.Get(2071011837), resourceCulture);
    }

    internal static string selectedCyl() {
        return GetResourceManager().GetString(StringTable.Get(2071011607), resourceCulture);
    }

    internal static string selectedCyl2() {
        return GetResourceManager().GetString(StringTable.Get(2071011636), resourceCulture);
    }

    internal static string selectedCyl3() {
        return GetResourceManager().GetString(StringTable.Get(2071011619), resourceCulture);
    }

    internal static string selectedCyl4() {
        return GetResourceManager().GetString(StringTable.Get(2071011673), resourceCulture);
    }

    internal static string selectedCyl5() {
        return GetResourceManager().GetString(StringTable.Get(2071011696), resourceCulture);
    }

    internal static string selectedCyl6() {
        return GetResourceManager().GetString(StringTable.Get(2071011681), resourceCulture);
    }

    internal static string selectedHistoryMap() {
        return GetResourceManager().GetString(StringTable.Get(2071011987), resourceCulture);
    }

    internal static string selectedHistoryMap741() {
        return GetResourceManager().GetString(StringTable.Get(2071011982), resourceCulture);
    }

    internal static string selectedMap1() {
        return GetResourceManager().GetString(StringTable.Get(2071012005), resourceCulture);
    }

    internal static string selectedMap41() {
        return GetResourceManager().GetString(StringTable.Get(2071012061), resourceCulture);
    }

    internal static string selectedMap42() {
        return GetResourceManager().GetString(StringTable.Get(2071012040), resourceCulture);
    }

    internal static string selectedMap5() {
        return GetResourceManager().GetString(StringTable.Get(2071012091), resourceCulture);
    }

    internal static string selectedMapH1() {
        return GetResourceManager().GetString(StringTable.Get(2071011862), resourceCulture);
    }

    internal static string selectedMapH2() {
        return GetResourceManager().GetString(StringTable.Get(2071011853), resourceCulture);
    }

    internal static string selectedMapH3() {
        return GetResourceManager().GetString(StringTable.Get(2071011896), resourceCulture);
    }

    internal static string selectedMapH4() {
        return GetResourceManager().GetString(StringTable.Get(2071011921), resourceCulture);
    }

    internal static string selectedMapH5() {
        return GetResourceManager().GetString(StringTable.Get(2071011914), resourceCulture);
    }

    internal static string selectedMapH6() {
        return GetResourceManager().GetString(StringTable.Get(2071011942), resourceCulture);
    }

    internal static string SELECTEDSCENE() {
        return GetResourceManager().GetString(StringTable.Get(2071012241), resourceCulture);
    }

    internal static string SELECTEDSCENE1() {
        return GetResourceManager().GetString(StringTable.Get(2071012238), resourceCulture);
    }

    internal static string SELECTEDSCENE2() {
        return GetResourceManager().GetString(StringTable.Get(2071012262), resourceCulture);
    }

    internal static string SELECTEDSCENE3() {
        return GetResourceManager().GetString(StringTable.Get(2071012307), resourceCulture);
    }

    internal static string SELECTEDSCENE4() {
        return GetResourceManager().GetString(StringTable.Get(2071012303), resourceCulture);
    }

    internal static string SELECTEDSCENE5() {
        return GetResourceManager().GetString(StringTable.Get(2071012345), resourceCulture);
    }

    internal static string selectedSceneLabel() {
        return GetResourceManager().GetString(StringTable.Get(2071012116), resourceCulture);
    }

    internal static string selectedSceneLabelH() {
        return GetResourceManager().GetString(StringTable.Get(2071012099), resourceCulture);
    }

    internal static string selectedSceneLabelLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071012155), resourceCulture);
    }

    internal static string selectedSceneLabelOff() {
        return GetResourceManager().GetString(StringTable.Get(2071012188), resourceCulture);
    }

    internal static string selectedSceneLabelOffH() {
        return GetResourceManager().GetString(StringTable.Get(2071012168), resourceCulture);
    }

    internal static string selectedSceneLabelOffLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071012197), resourceCulture);
    }

    internal static string Selection() {
        return GetResourceManager().GetString(StringTable.Get(2071014559), resourceCulture);
    }

    internal static string Selection1() {
        return GetResourceManager().GetString(StringTable.Get(2071014583), resourceCulture);
    }

    internal static string Selection3() {
        return GetResourceManager().GetString(StringTable.Get(2071014572), resourceCulture);
    }

    internal static string Selection4() {
        return GetResourceManager().GetString(StringTable.Get(2071014622), resourceCulture);
    }

    internal static string Selection5() {
        return GetResourceManager().GetString(StringTable.Get(2071014644), resourceCulture);
    }

    internal static string Selection6() {
        return GetResourceManager().GetString(StringTable.Get(2071014626), resourceCulture);
    }

    internal static string Settings() {
        return GetResourceManager().GetString(StringTable.Get(2071014427), resourceCulture);
    }

    internal static string Settings2() {
        return GetResourceManager().GetString(StringTable.Get(2071014449), resourceCulture);
    }

    internal static string settings3() {
        return GetResourceManager().GetString(StringTable.Get(2071014444), resourceCulture);
    }

    internal static string settings4() {
        return GetResourceManager().GetString(StringTable.Get(2071014490), resourceCulture);
    }

    internal static string Settings5() {
        return GetResourceManager().GetString(StringTable.Get(2071014518), resourceCulture);
    }

    internal static string settings6() {
        return GetResourceManager().GetString(StringTable.Get(2071014496), resourceCulture);
    }

    internal static string Setup_Core_2554() {
        return GetResourceManager().GetString(StringTable.Get(2071014814), resourceCulture);
    }

    internal static string SetupCore() {
        return GetResourceManager().GetString(StringTable.Get(2071014795), resourceCulture);
    }

    internal static string SetupCore1() {
        return GetResourceManager().GetString(StringTable.Get(2071014816), resourceCulture);
    }

    internal static string SetupCore2() {
        return GetResourceManager().GetString(StringTable.Get(2071014879), resourceCulture);
    }

    internal static string SetupCore3() {
        return GetResourceManager().GetString(StringTable.Get(2071014903), resourceCulture);
    }

    internal static string SetupCore4() {
        return GetResourceManager().GetString(StringTable.Get(2071014893), resourceCulture);
    }

    internal static string SetupH() {
        return GetResourceManager().GetString(StringTable.Get(2071014682), resourceCulture);
    }

    internal static string SetupH2() {
        return GetResourceManager().GetString(StringTable.Get(2071014706), resourceCulture);
    }

    internal static string SetupH3() {
        return GetResourceManager().GetString(StringTable.Get(2071014703), resourceCulture);
    }

    internal static string SetupH4() {
        return GetResourceManager().GetString(StringTable.Get(2071014724), resourceCulture);
    }

    internal static string SetupH5() {
        return GetResourceManager().GetString(StringTable.Get(2071014781), resourceCulture);
    }

    internal static string steps0f1() {
        return GetResourceManager().GetString(StringTable.Get(2071015060), resourceCulture);
    }

    internal static string Steps0f2() {
        return GetResourceManager().GetString(StringTable.Get(2071015041), resourceCulture);
    }

    internal static string steps0fEight() {
        return GetResourceManager().GetString(StringTable.Get(2071015100), resourceCulture);
    }

    internal static string Steps0fFive() {
        return GetResourceManager().GetString(StringTable.Get(2071015083), resourceCulture);
    }

    internal static string steps0fSix() {
        return GetResourceManager().GetString(StringTable.Get(2071015108), resourceCulture);
    }

    internal static string steps0fThree() {
        return GetResourceManager().GetString(StringTable.Get(2071015154), resourceCulture);
    }

    internal static string Steps0fTwo() {
        return GetResourceManager().GetString(StringTable.Get(2071015145), resourceCulture);
    }

    internal static string steps1f2() {
        return GetResourceManager().GetString(StringTable.Get(2071014912), resourceCulture);
    }

    internal static string Steps1f7() {
        return GetResourceManager().GetString(StringTable.Get(2071014973), resourceCulture);
    }

    internal static string Terminal() {
        return GetResourceManager().GetString(StringTable.Get(2071060649), resourceCulture);
    }

    internal static string Terminal1() {
        return GetResourceManager().GetString(StringTable.Get(2071060679), resourceCulture);
    }

    internal static string terminal2() {
        return GetResourceManager().GetString(StringTable.Get(2071054340), resourceCulture);
    }

    internal static string Textbox() {
        return GetResourceManager().GetString(StringTable.Get(2071054384), resourceCulture);
    }

    internal static string TextBox2() {
        return GetResourceManager().GetString(StringTable.Get(2071054411), resourceCulture);
    }

    internal static string textbox21() {
        return GetResourceManager().GetString(StringTable.Get(2071060493), resourceCulture);
    }

    internal static string TextPad() {
        return GetResourceManager().GetString(StringTable.Get(2071060541), resourceCulture);
    }

    internal static string TextPad2() {
        return GetResourceManager().GetString(StringTable.Get(2071060525), resourceCulture);
    }

    internal static string TextPad3() {
        return GetResourceManager().GetString(StringTable.Get(2071060575), resourceCulture);
    }

    internal static string TextPad4() {
        return GetResourceManager().GetString(StringTable.Get(2071060554), resourceCulture);
    }

    internal static string TextPad5() {
        return GetResourceManager().GetString(StringTable.Get(2071054383), resourceCulture);
    }

    internal static string TextPad6() {
        return GetResourceManager().GetString(StringTable.Get(2071054426), resourceCulture);
    }

    internal static string TEXTPAD61() {
        return GetResourceManager().GetString(StringTable.Get(2071060602), resourceCulture);
    }

    internal static string tim() {
        return GetResourceManager().GetString(StringTable.Get(2071060885), resourceCulture);
    }

    internal static string time_2412911() {
        return GetResourceManager().GetString(StringTable.Get(2071054650), resourceCulture);
    }

    internal static string timev2() {
        return GetResourceManager().GetString(StringTable.Get(2071054678), resourceCulture);
    }

    internal static string timeview1() {
        return GetResourceManager().GetString(StringTable.Get(2071054606), resourceCulture);
    }

    internal static string timl() {
        return GetResourceManager().GetString(StringTable.Get(2071060928), resourceCulture);
    }

    internal static string timLabel() {
        return GetResourceManager().GetString(StringTable.Get(2071060970), resourceCulture);
    }

    internal static string TIMmask() {
        return GetResourceManager().GetString(StringTable.Get(2071060791), resourceCulture);
    }

    internal static string TIMmask2() {
        return GetResourceManager().GetString(StringTable.Get(2071060829), resourceCulture);
    }

    internal static string TIMmask3() {
        return GetResourceManager().GetString(StringTable.Get(2071060837), resourceCulture);
    }

    internal static string TIMmask4() {
        return GetResourceManager().GetString(StringTable.Get(2071061133), resourceCulture);
    }

    internal static string TIMmask5() {
        return GetResourceManager().GetString(StringTable.Get(2071061160), resourceCulture);
    }

    internal static string TIMMASKPROGRESS() {
        return GetResourceManager().GetString(StringTable.Get(2071061240), resourceCulture);
    }

    internal static string up() {
        return GetResourceManager().GetString(StringTable.Get(2071014955), resourceCulture);
    }

    internal static string UpArrow() {
        return GetResourceManager().GetString(StringTable.Get(2071015002), resourceCulture);
    }

    internal static string upArrow2() {
        return GetResourceManager().GetString(StringTable.Get(2071015028), resourceCulture);
    }

    internal static string UpArrow2Large() {
        return GetResourceManager().GetString(StringTable.Get(2071015014), resourceCulture);
    }

    internal static string upArrowLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071015312), resourceCulture);
    }

    internal static string UPLARGE() {
        return GetResourceManager().GetString(StringTable.Get(2071015296), resourceCulture);
    }

    internal static string UPLARGEH() {
        return GetResourceManager().GetString(StringTable.Get(2071015347), resourceCulture);
    }

    internal static string UPLARGEW() {
        return GetResourceManager().GetString(StringTable.Get(2071015331), resourceCulture);
    }

    internal static string upWx() {
        return GetResourceManager().GetString(StringTable.Get(2071015378), resourceCulture);
    }

    internal static string upWx1() {
        return GetResourceManager().GetString(StringTable.Get(2071015374), resourceCulture);
    }

    internal static string upWxLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071015397), resourceCulture);
    }

    internal static string upWxSml() {
        return GetResourceManager().GetString(StringTable.Get(2071015184), resourceCulture);
    }

    internal static string upWxSmlOne() {
        return GetResourceManager().GetString(StringTable.Get(2071015182), resourceCulture);
    }

    internal static string VIEW() {
        return GetResourceManager().GetString(StringTable.Get(2071054533), resourceCulture);
    }

    internal static string view007() {
        return GetResourceManager().GetString(StringTable.Get(2071054581), resourceCulture);
    }

    internal static string View2() {
        return GetResourceManager().GetString(StringTable.Get(2071054564), resourceCulture);
    }

    internal static string View3() {
        return GetResourceManager().GetString(StringTable.Get(2071054571), resourceCulture);
    }

    internal static string view4() {
        return GetResourceManager().GetString(StringTable.Get(2071054439), resourceCulture);
    }

    internal static string viewBTN() {
        return GetResourceManager().GetString(StringTable.Get(2071054748), resourceCulture);
    }

    internal static string viewBTN1() {
        return GetResourceManager().GetString(StringTable.Get(2071054732), resourceCulture);
    }

    internal static string ViewBtn2() {
        return GetResourceManager().GetString(StringTable.Get(2071054780), resourceCulture);
    }

    internal static string ViewBtn3() {
        return GetResourceManager().GetString(StringTable.Get(2071054801), resourceCulture);
    }

    internal static string ViewBTN4() {
        return GetResourceManager().GetString(StringTable.Get(2071054785), resourceCulture);
    }

    internal static string viewBTN5() {
        return GetResourceManager().GetString(StringTable.Get(2071054832), resourceCulture);
    }

    internal static string ViewBTN6() {
        return GetResourceManager().GetString(StringTable.Get(2071054819), resourceCulture);
    }

    internal static string ViewStitch() {
        return GetResourceManager().GetString(StringTable.Get(2071054620), resourceCulture);
    }

    internal static string VIEWstitchh() {
        return GetResourceManager().GetString(StringTable.Get(2071054658), resourceCulture);
    }

    internal static string WARN1() {
        return GetResourceManager().GetString(StringTable.Get(2071015226), resourceCulture);
    }

    internal static string WARN2() {
        return GetResourceManager().GetString(StringTable.Get(2071015260), resourceCulture);
    }

    internal static string WARN3() {
        return GetResourceManager().GetString(StringTable.Get(2071015240), resourceCulture);
    }

    internal static string WARN4() {
        return GetResourceManager().GetString(StringTable.Get(2071015270), resourceCulture);
    }

    internal static string WHITEDWX() {
        return GetResourceManager().GetString(StringTable.Get(2071013523), resourceCulture);
    }

    internal static string wmOFF() {
        return GetResourceManager().GetString(StringTable.Get(2071013519), resourceCulture);
    }

    internal static string WMOFFHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071013542), resourceCulture);
    }

    internal static string WMOFFOFFHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071013585), resourceCulture);
    }

    internal static string WMOFFOFFHOVER13() {
        return GetResourceManager().GetString(StringTable.Get(2071013576), resourceCulture);
    }

    internal static string WMOFFOFFHOVER18() {
        return GetResourceManager().GetString(StringTable.Get(2071013604), resourceCulture);
    }

    internal static string WOFF() {
        return GetResourceManager().GetString(StringTable.Get(2071013404), resourceCulture);
    }

    internal static string WOFFHover() {
        return GetResourceManager().GetString(StringTable.Get(2071013384), resourceCulture);
    }

    internal static string WOFFHover2() {
        return GetResourceManager().GetString(StringTable.Get(2071013413), resourceCulture);
    }

    internal static string WOFFHover3() {
        return GetResourceManager().GetString(StringTable.Get(2071013418), resourceCulture);
    }

    internal static string WOFFHover7() {
        return GetResourceManager().GetString(StringTable.Get(2071013471), resourceCulture);
    }

    internal static string WOFFOFFHOVERR4() {
        return GetResourceManager().GetString(StringTable.Get(2071013448), resourceCulture);
    }

    internal static string WOFFOFFHOVERR5() {
        return GetResourceManager().GetString(StringTable.Get(2071013498), resourceCulture);
    }

    internal static string write() {
        return GetResourceManager().GetString(StringTable.Get(2071013777), resourceCulture);
    }

    internal static string WRITE1() {
        return GetResourceManager().GetString(StringTable.Get(2071013762), resourceCulture);
    }

    internal static string WRITECHUNK() {
        return GetResourceManager().GetString(StringTable.Get(2071013823), resourceCulture);
    }

    internal static string writechunk2() {
        return GetResourceManager().GetString(StringTable.Get(2071013843), resourceCulture);
    }

    internal static string writechunk3() {
        return GetResourceManager().GetString(StringTable.Get(2071013838), resourceCulture);
    }

    internal static string writeTWO() {
        return GetResourceManager().GetString(StringTable.Get(2071013861), resourceCulture);
    }

    internal static string wsm() {
        return GetResourceManager().GetString(StringTable.Get(2071013651), resourceCulture);
    }

    internal static string WSMHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071013643), resourceCulture);
    }

    internal static string WSMOFF() {
        return GetResourceManager().GetString(StringTable.Get(2071013691), resourceCulture);
    }

    internal static string wsmOFF1() {
        return GetResourceManager().GetString(StringTable.Get(2071013719), resourceCulture);
    }

    internal static string WSMOFFHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071013710), resourceCulture);
    }

    internal static string wsmOFFOFFHOVER13() {
        return GetResourceManager().GetString(StringTable.Get(2071013729), resourceCulture);
    }

    internal static string X16() {
        return GetResourceManager().GetString(StringTable.Get(2071014046), resourceCulture);
    }

    internal static string X16HOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071014026), resourceCulture);
    }

    internal static string X16SML() {
        return GetResourceManager().GetString(StringTable.Get(2071014052), resourceCulture);
    }

    internal static string X16SMLH() {
        return GetResourceManager().GetString(StringTable.Get(2071014098), resourceCulture);
    }

    internal static string X16SMLHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071014092), resourceCulture);
    }

    internal static string x16SMLWH() {
        return GetResourceManager().GetString(StringTable.Get(2071014143), resourceCulture);
    }

    internal static string XOU() {
        return GetResourceManager().GetString(StringTable.Get(2071013917), resourceCulture);
    }

    internal static string XOU1() {
        return GetResourceManager().GetString(StringTable.Get(2071013891), resourceCulture);
    }

    internal static string XOU2() {
        return GetResourceManager().GetString(StringTable.Get(2071013949), resourceCulture);
    }

    internal static string XOU3() {
        return GetResourceManager().GetString(StringTable.Get(2071013929), resourceCulture);
    }

    internal static string XOU4() {
        return GetResourceManager().GetString(StringTable.Get(2071013953), resourceCulture);
    }

    internal static string XOU5() {
        return GetResourceManager().GetString(StringTable.Get(2071014013), resourceCulture);
    }

    internal static string XOURED() {
        return GetResourceManager().GetString(StringTable.Get(2071014293), resourceCulture);
    }

    internal static string XOUREDHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071014272), resourceCulture);
    }

    internal static string XOUREDLARGE() {
        return GetResourceManager().GetString(StringTable.Get(2071014329), resourceCulture);
    }

    internal static string XOUREDLargeH() {
        return GetResourceManager().GetString(StringTable.Get(2071014315), resourceCulture);
    }

    internal static string XOUREDLARGEW() {
        return GetResourceManager().GetString(StringTable.Get(2071014336), resourceCulture);
    }

    internal static string XOUREDOFF() {
        return GetResourceManager().GetString(StringTable.Get(2071014397), resourceCulture);
    }

    internal static string XOUREDOFFH() {
        return GetResourceManager().GetString(StringTable.Get(2071014383), resourceCulture);
    }

    internal static string XOUREDSMALLH() {
        return GetResourceManager().GetString(StringTable.Get(2071014148), resourceCulture);
    }

    internal static string XOUREDSMALLW() {
        return GetResourceManager().GetString(StringTable.Get(2071014199), resourceCulture);
    }

    internal static string XOUREDSMLW() {
        return GetResourceManager().GetString(StringTable.Get(2071014189), resourceCulture);
    }

    internal static string XOURIGHT() {
        return GetResourceManager().GetString(StringTable.Get(2071014239), resourceCulture);
    }

    internal static string XOURIGHT1() {
        return GetResourceManager().GetString(StringTable.Get(2071014260), resourceCulture);
    }

    internal static string XOURIGHT16SMLW() {
        return GetResourceManager().GetString(StringTable.Get(2071014241), resourceCulture);
    }

    internal static string YPARR() {
        return GetResourceManager().GetString(StringTable.Get(2071016601), resourceCulture);
    }

    internal static string YPARR1() {
        return GetResourceManager().GetString(StringTable.Get(2071016629), resourceCulture);
    }

    internal static string YPARR2() {
        return GetResourceManager().GetString(StringTable.Get(2071016620), resourceCulture);
    }

    internal static string yparr3() {
        return GetResourceManager().GetString(StringTable.Get(2071016671), resourceCulture);
    }

    internal static string yparr4() {
        return GetResourceManager().GetString(StringTable.Get(2071016693), resourceCulture);
    }

    internal static string YPARR5() {
        return GetResourceManager().GetString(StringTable.Get(2071016684), resourceCulture);
    }

    internal static string yparrLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071016454), resourceCulture);
    }

    internal static string YPARRLarge1() {
        return GetResourceManager().GetString(StringTable.Get(2071016508), resourceCulture);
    }

    internal static string yparrLargeH() {
        return GetResourceManager().GetString(StringTable.Get(2071016532), resourceCulture);
    }

    internal static string yparrLargeW() {
        return GetResourceManager().GetString(StringTable.Get(2071016515), resourceCulture);
    }

    internal static string yParrSmall() {
        return GetResourceManager().GetString(StringTable.Get(2071016572), resourceCulture);
    }

    internal static string yParrSmallH() {
        return GetResourceManager().GetString(StringTable.Get(2071016556), resourceCulture);
    }

    internal static string YPARRSML() {
        return GetResourceManager().GetString(StringTable.Get(2071016858), resourceCulture);
    }

    internal static string YPARRSML1() {
        return GetResourceManager().GetString(StringTable.Get(2071016881), resourceCulture);
    }

    internal static string YPARRSML2() {
        return GetResourceManager().GetString(StringTable.Get(2071016873), resourceCulture);
    }

    internal static string yparrSML3() {
        return GetResourceManager().GetString(StringTable.Get(2071016899), resourceCulture);
    }

    internal static string yparrSML5() {
        return GetResourceManager().GetString(StringTable.Get(2071016952), resourceCulture);
    }

    internal static string yparrSMLLeft() {
        return GetResourceManager().GetString(StringTable.Get(2071016727), resourceCulture);
    }

    internal static string YPARRSMLLEFT1() {
        return GetResourceManager().GetString(StringTable.Get(2071016719), resourceCulture);
    }

    internal static string YPARRSMLLEFT2() {
        return GetResourceManager().GetString(StringTable.Get(2071016742), resourceCulture);
    }

    internal static string YPARRSMLLEFT3() {
        return GetResourceManager().GetString(StringTable.Get(2071016785), resourceCulture);
    }

    internal static string YPARRSMLLEFT35() {
        return GetResourceManager().GetString(StringTable.Get(2071016783), resourceCulture);
    }

    internal static string YPARRSMLLEFT5() {
        return GetResourceManager().GetString(StringTable.Get(2071016800), resourceCulture);
    }

    internal static string YPARRSMLR() {
        return GetResourceManager().GetString(StringTable.Get(2071017118), resourceCulture);
    }

    internal static string YPARRSMLR1() {
        return GetResourceManager().GetString(StringTable.Get(2071017141), resourceCulture);
    }

    internal static string YPARRSMLR2() {
        return GetResourceManager().GetString(StringTable.Get(2071017132), resourceCulture);
    }

    internal static string YPARRSMLRHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071017176), resourceCulture);
    }

    internal static string YPARRSMLRR3() {
        return GetResourceManager().GetString(StringTable.Get(2071017204), resourceCulture);
    }

    internal static string YPARRSMLRRHOVER35() {
        return GetResourceManager().GetString(StringTable.Get(2071017187), resourceCulture);
    }

    internal static string YPARRSMLW() {
        return GetResourceManager().GetString(StringTable.Get(2071016991), resourceCulture);
    }

    internal static string YPARRSMLW4() {
        return GetResourceManager().GetString(StringTable.Get(2071017015), resourceCulture);
    }

    internal static string YPARRSMLW5() {
        return GetResourceManager().GetString(StringTable.Get(2071016995), resourceCulture);
    }

    internal static string YPARRSMLWHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071017050), resourceCulture);
    }

    internal static string YPARRSMLWHOVER1() {
        return GetResourceManager().GetString(StringTable.Get(2071017075), resourceCulture);
    }

    internal static string YPARRSMLWHOVER5() {
        return GetResourceManager().GetString(StringTable.Get(2071017070), resourceCulture);
    }

    internal static string ZOOM100() {
        return GetResourceManager().GetString(StringTable.Get(2071017369), resourceCulture);
    }

    internal static string ZOOM100H() {
        return GetResourceManager().GetString(StringTable.Get(2071017354), resourceCulture);
    }

    internal static string ZOOM100HOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071017376), resourceCulture);
    }

    internal static string zoom100LargeH() {
        return GetResourceManager().GetString(StringTable.Get(2071017436), resourceCulture);
    }

    internal static string zoom100LargeHen() {
        return GetResourceManager().GetString(StringTable.Get(2071017421), resourceCulture);
    }

    internal static string ZOOM100W() {
        return GetResourceManager().GetString(StringTable.Get(2071017470), resourceCulture);
    }

    internal static string zoom100w7() {
        return GetResourceManager().GetString(StringTable.Get(2071017449), resourceCulture);
    }

    internal static string ZOOMOUT() {
        return GetResourceManager().GetString(StringTable.Get(2071017221), resourceCulture);
    }

    internal static string zoomOUTH() {
        return GetResourceManager().GetString(StringTable.Get(2071017267), resourceCulture);
    }

    internal static string ZOOMOUTH6HOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071017260), resourceCulture);
    }

    internal static string zoomout7W() {
        return GetResourceManager().GetString(StringTable.Get(2071017311), resourceCulture);
    }

    internal static string zoomOutHaigHL() {
        return GetResourceManager().GetString(StringTable.Get(2071017334), resourceCulture);
    }

    internal static string ZOOMOUTHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071017312), resourceCulture);
    }

    internal static string ZOOMOUTHOVER6() {
        return GetResourceManager().GetString(StringTable.Get(2071015571), resourceCulture);
    }

    internal static string ZOOMOUTHOVER61() {
        return GetResourceManager().GetString(StringTable.Get(2071015566), resourceCulture);
    }

    internal static string ZOOP() {
        return GetResourceManager().GetString(StringTable.Get(2071015608), resourceCulture);
    }

    internal static string Zoop2() {
        return GetResourceManager().GetString(StringTable.Get(2071015594), resourceCulture);
    }

    internal static string ZOOP3() {
        return GetResourceManager().GetString(StringTable.Get(2071015623), resourceCulture);
    }

    internal static string ZOOP4() {
        return GetResourceManager().GetString(StringTable.Get(2071015677), resourceCulture);
    }

    internal static string ZOOP5() {
        return GetResourceManager().GetString(StringTable.Get(2071015659), resourceCulture);
    }

    internal static string ZOOPBIG() {
        return GetResourceManager().GetString(StringTable.Get(2071015428), resourceCulture);
    }

    internal static string ZOOPBIGHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071015479), resourceCulture);
    }

    internal static string zoopklarge() {
        return GetResourceManager().GetString(StringTable.Get(2071015470), resourceCulture);
    }

    internal static string ZOOPLARGEH() {
        return GetResourceManager().GetString(StringTable.Get(2071015518), resourceCulture);
    }

    internal static string zoopLargeW() {
        return GetResourceManager().GetString(StringTable.Get(2071015498), resourceCulture);
    }

    internal static string zoopLargeHover() {
        return GetResourceManager().GetString(StringTable.Get(2071015522), resourceCulture);
    }

    internal static string ZOOPSM() {
        return GetResourceManager().GetString(StringTable.Get(2071015834), resourceCulture);
    }

    internal static string ZOOPSM2() {
        return GetResourceManager().GetString(StringTable.Get(2071015859), resourceCulture);
    }

    internal static string ZOOPSM3() {
        return GetResourceManager().GetString(StringTable.Get(2071015892), resourceCulture);
    }

    internal static string zoopSM4() {
        return GetResourceManager().GetString(StringTable.Get(2071015874), resourceCulture);
    }

    internal static string ZOOPSM6() {
        return GetResourceManager().GetString(StringTable.Get(2071015908), resourceCulture);
    }

    internal static string ZOOPSMAL() {
        return GetResourceManager().GetString(StringTable.Get(2071015698), resourceCulture);
    }

    internal static string ZOOPSMALLH() {
        return GetResourceManager().GetString(StringTable.Get(2071015734), resourceCulture);
    }

    internal static string ZOOPSMALLH1() {
        return GetResourceManager().GetString(StringTable.Get(2071015723), resourceCulture);
    }

    internal static string zoopsmallH4() {
        return GetResourceManager().GetString(StringTable.Get(2071015759), resourceCulture);
    }

    internal static string ZOOPSMALLH6() {
        return GetResourceManager().GetString(StringTable.Get(2071015780), resourceCulture);
    }

    internal static string ZOOPSMALLHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071016082), resourceCulture);
    }

    internal static string ZOOPSMALLHOVER2() {
        return GetResourceManager().GetString(StringTable.Get(2071016079), resourceCulture);
    }

    internal static string ZOOPSMALLHOVER3() {
        return GetResourceManager().GetString(StringTable.Get(2071016127), resourceCulture);
    }

    internal static string ZOOPSMALLHOVER4() {
        return GetResourceManager().GetString(StringTable.Get(2071016104), resourceCulture);
    }

    internal static string ZOOPSMALLHOVER5() {
        return GetResourceManager().GetString(StringTable.Get(2071016133), resourceCulture);
    }

    internal static string zoopsmallH5() {
        return GetResourceManager().GetString(StringTable.Get(2071016179), resourceCulture);
    }

    internal static string ZOOPSMALLHOVER6() {
        return GetResourceManager().GetString(StringTable.Get(2071016173), resourceCulture);
    }

    internal static string ZOOPSMLTWO() {
        return GetResourceManager().GetString(StringTable.Get(2071015961), resourceCulture);
    }

    internal static string ZOOPSMLTWO1() {
        return GetResourceManager().GetString(StringTable.Get(2071015988), resourceCulture);
    }

    internal static string ZOOPSMLTWOH() {
        return GetResourceManager().GetString(StringTable.Get(2071015973), resourceCulture);
    }

    internal static string zoopSMLTWOHH() {
        return GetResourceManager().GetString(StringTable.Get(2071016028), resourceCulture);
    }

    internal static string ZOOPSMLTWOHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071016013), resourceCulture);
    }

    internal static string ZOOPSMLTWOHOVERH() {
        return GetResourceManager().GetString(StringTable.Get(2071016062), resourceCulture);
    }

    internal static string ZOOPSMLTWOHOVERR66() {
        return GetResourceManager().GetString(StringTable.Get(2071016042), resourceCulture);
    }

    internal static string zopsNE() {
        return GetResourceManager().GetString(StringTable.Get(2071016327), resourceCulture);
    }

    internal static string ZOPSNEHH() {
        return GetResourceManager().GetString(StringTable.Get(2071016380), resourceCulture);
    }

    internal static string ZOPSNEHOVERH() {
        return GetResourceManager().GetString(StringTable.Get(2071016362), resourceCulture);
    }

    internal static string ZOPSNEHOVERW() {
        return GetResourceManager().GetString(StringTable.Get(2071016385), resourceCulture);
    }

    internal static string ZOPSNEHOVERWW() {
        return GetResourceManager().GetString(StringTable.Get(2071016420), resourceCulture);
    }

    internal static string ZOPSNEOFF() {
        return GetResourceManager().GetString(StringTable.Get(2071016209), resourceCulture);
    }

    internal static string ZOPSNEOFFH() {
        return GetResourceManager().GetString(StringTable.Get(2071016194), resourceCulture);
    }

    internal static string ZOPSNEOFSS() {
        return GetResourceManager().GetString(StringTable.Get(2071016253), resourceCulture);
    }

    internal static string ZOPSNESMLH() {
        return GetResourceManager().GetString(StringTable.Get(2071016235), resourceCulture);
    }

    internal static string ZOPSNESMLH2() {
        return GetResourceManager().GetString(StringTable.Get(2071016256), resourceCulture);
    }

    internal static string ZOPSNESMLW() {
        return GetResourceManager().GetString(StringTable.Get(2071016319), resourceCulture);
    }

    internal static string ZWMH() {
        return GetResourceManager().GetString(StringTable.Get(2071018644), resourceCulture);
    }

    internal static string ZWMH2() {
        return GetResourceManager().GetString(StringTable.Get(2071018636), resourceCulture);
    }

    internal static string ZWMH3() {
        return GetResourceManager().GetString(StringTable.Get(2071018687), resourceCulture);
    }

    internal static string ZWMH4() {
        return GetResourceManager().GetString(StringTable.Get(2071018709), resourceCulture);
    }

    internal static string ZWMH5() {
        return GetResourceManager().GetString(StringTable.Get(2071018693), resourceCulture);
    }

    internal static string ZWMHoverH6() {
        return GetResourceManager().GetString(StringTable.Get(2071018739), resourceCulture);
    }

    internal static string ZWNghOh() {
        return GetResourceManager().GetString(StringTable.Get(2071018516), resourceCulture);
    }

    internal static string ZWNghOh1() {
        return GetResourceManager().GetString(StringTable.Get(2071018501), resourceCulture);
    }

    internal static string ZWNGHOH2() {
        return GetResourceManager().GetString(StringTable.Get(2071018544), resourceCulture);
    }

    internal static string ZWNGHOH3() {
        return GetResourceManager().GetString(StringTable.Get(2071018542), resourceCulture);
    }

    internal static string ZWNGHOH4() {
        return GetResourceManager().GetString(StringTable.Get(2071018586), resourceCulture);
    }

    internal static string ZWNGHOH5() {
        return GetResourceManager().GetString(StringTable.Get(2071018614), resourceCulture);
    }

    internal static string ZWNGHOH6() {
        return GetResourceManager().GetString(StringTable.Get(2071018598), resourceCulture);
    }

    internal static string ZWNH() {
        return GetResourceManager().GetString(StringTable.Get(2071018899), resourceCulture);
    }

    internal static string ZWNH1() {
        return GetResourceManager().GetString(StringTable.Get(2071018893), resourceCulture);
    }

    internal static string ZWNH2() {
        return GetResourceManager().GetString(StringTable.Get(2071018943), resourceCulture);
    }

    internal static string ZWNH3() {
        return GetResourceManager().GetString(StringTable.Get(2071018922), resourceCulture);
    }

    internal static string ZWNH4() {
        return GetResourceManager().GetString(StringTable.Get(2071018948), resourceCulture);
    }

    internal static string ZWNH5() {
        return GetResourceManager().GetString(StringTable.Get(2071018998), resourceCulture);
    }

    internal static string ZWNH6() {
        return GetResourceManager().GetString(StringTable.Get(2071018980), resourceCulture);
    }

    internal static string ZWNhh() {
        return GetResourceManager().GetString(StringTable.Get(2071018775), resourceCulture);
    }

    internal static string ZWNHHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071018766), resourceCulture);
    }

    internal static string ZWNHHOVER1() {
        return GetResourceManager().GetString(StringTable.Get(2071018788), resourceCulture);
    }

    internal static string ZWNHHOVER2() {
        return GetResourceManager().GetString(StringTable.Get(2071018839), resourceCulture);
    }

    internal static string ZWNHHOVER3() {
        return GetResourceManager().GetString(StringTable.Get(2071018823), resourceCulture);
    }

    internal static string ZWNHHOVER4() {
        return GetResourceManager().GetString(StringTable.Get(2071018865), resourceCulture);
    }

    internal static string ZWNHHOVER5() {
        return GetResourceManager().GetString(StringTable.Get(2071018849), resourceCulture);
    }

    internal static string ZWNHHOVER7() {
        return GetResourceManager().GetString(StringTable.Get(2071019165), resourceCulture);
    }

    internal static string ZWNHOH() {
        return GetResourceManager().GetString(StringTable.Get(2071019150), resourceCulture);
    }

    internal static string ZWNHOH1() {
        return GetResourceManager().GetString(StringTable.Get(2071019198), resourceCulture);
    }

    internal static string ZWNHOH2() {
        return GetResourceManager().GetString(StringTable.Get(2071019176), resourceCulture);
    }

    internal static string ZWNHOH3() {
        return GetResourceManager().GetString(StringTable.Get(2071019205), resourceCulture);
    }

    internal static string ZWNHOH4() {
        return GetResourceManager().GetString(StringTable.Get(2071019249), resourceCulture);
    }

    internal static string ZWNHOH5() {
        return GetResourceManager().GetString(StringTable.Get(2071019244), resourceCulture);
    }

    internal static string ZWNHOW() {
        return GetResourceManager().GetString(StringTable.Get(2071019034), resourceCulture);
    }

    internal static string ZWNHOW1() {
        return GetResourceManager().GetString(StringTable.Get(2071019019), resourceCulture);
    }

    internal static string ZWNHOW2() {
        return GetResourceManager().GetString(StringTable.Get(2071019040), resourceCulture);
    }

    internal static string ZWNHOW3() {
        return GetResourceManager().GetString(StringTable.Get(2071019091), resourceCulture);
    }

    internal static string ZWNHOW4() {
        return GetResourceManager().GetString(StringTable.Get(2071019082), resourceCulture);
    }

    internal static string ZWNHOW5() {
        return GetResourceManager().GetString(StringTable.Get(2071019129), resourceCulture);
    }

    internal static string ZWNHOW6() {
        return GetResourceManager().GetString(StringTable.Get(2071019113), resourceCulture);
    }

    internal static string ZWNhw() {
        return GetResourceManager().GetString(StringTable.Get(2071019417), resourceCulture);
    }

    internal static string ZWNHW13() {
        return GetResourceManager().GetString(StringTable.Get(2071019403), resourceCulture);
    }

    internal static string ZWNHW3() {
        return GetResourceManager().GetString(StringTable.Get(2071019438), resourceCulture);
    }

    internal static string ZWNHW4() {
        return GetResourceManager().GetString(StringTable.Get(2071019481), resourceCulture);
    }

    internal static string ZWNHW5() {
        return GetResourceManager().GetString(StringTable.Get(2071019510), resourceCulture);
    }

    internal static string ZWNHW6() {
        return GetResourceManager().GetString(StringTable.Get(2071019502), resourceCulture);
    }

    internal static string ZWNHWLarge() {
        return GetResourceManager().GetString(StringTable.Get(2071019269), resourceCulture);
    }

    internal static string ZWNHWLargeH() {
        return GetResourceManager().GetString(StringTable.Get(2071019327), resourceCulture);
    }

    internal static string ZWNHWLargeH13() {
        return GetResourceManager().GetString(StringTable.Get(2071019307), resourceCulture);
    }

    internal static string ZWNHWLargeH3() {
        return GetResourceManager().GetString(StringTable.Get(2071019335), resourceCulture);
    }

    internal static string ZWNHWLargeH4() {
        return GetResourceManager().GetString(StringTable.Get(2071019377), resourceCulture);
    }

    internal static string ZWNHWLargeH5() {
        return GetResourceManager().GetString(StringTable.Get(2071019371), resourceCulture);
    }

    internal static string ZWNKWH() {
        return GetResourceManager().GetString(StringTable.Get(2071017615), resourceCulture);
    }

    internal static string ZWNKWH1() {
        return GetResourceManager().GetString(StringTable.Get(2071017636), resourceCulture);
    }

    internal static string ZWNKWHHH2() {
        return GetResourceManager().GetString(StringTable.Get(2071017682), resourceCulture);
    }

    internal static string ZWNKWHHH3() {
        return GetResourceManager().GetString(StringTable.Get(2071017675), resourceCulture);
    }

    internal static string ZWNKWHHH4() {
        return GetResourceManager().GetString(StringTable.Get(2071017710), resourceCulture);
    }

    internal static string ZWNKWHL() {
        return GetResourceManager().GetString(StringTable.Get(2071017503), resourceCulture);
    }

    internal static string ZWNKWHLHH() {
        return GetResourceManager().GetString(StringTable.Get(2071017483), resourceCulture);
    }

    internal static string ZWNKWHLHH1() {
        return GetResourceManager().GetString(StringTable.Get(2071017508), resourceCulture);
    }

    internal static string ZWNKWHLHH2() {
        return GetResourceManager().GetString(StringTable.Get(2071017552), resourceCulture);
    }

    internal static string ZWNKWHLHHNN4() {
        return GetResourceManager().GetString(StringTable.Get(2071017539), resourceCulture);
    }

    internal static string ZWNKWHLHHNN5() {
        return GetResourceManager().GetString(StringTable.Get(2071017593), resourceCulture);
    }

    internal static string ZWNKWHLSML() {
        return GetResourceManager().GetString(StringTable.Get(2071017873), resourceCulture);
    }

    internal static string ZWNKWHLWSM() {
        return GetResourceManager().GetString(StringTable.Get(2071017858), resourceCulture);
    }

    internal static string ZWNKWHLWSMH33() {
        return GetResourceManager().GetString(StringTable.Get(2071017918), resourceCulture);
    }

    internal static string ZWNKWHLWSMH4() {
        return GetResourceManager().GetString(StringTable.Get(2071017896), resourceCulture);
    }

    internal static string ZWNKWHLWSMH5() {
        return GetResourceManager().GetString(StringTable.Get(2071017947), resourceCulture);
    }

    internal static string ZWNKWHLWSMH6() {
        return GetResourceManager().GetString(StringTable.Get(2071017969), resourceCulture);
    }

    internal static string ZWNKWHLWSMH66() {
        return GetResourceManager().GetString(StringTable.Get(2071017964), resourceCulture);
    }

    internal static string ZWNKWHLWW() {
        return GetResourceManager().GetString(StringTable.Get(2071017759), resourceCulture);
    }

    internal static string ZWNKWHLWW1() {
        return GetResourceManager().GetString(StringTable.Get(2071017738), resourceCulture);
    }

    internal static string ZWNKWHLWW2() {
        return GetResourceManager().GetString(StringTable.Get(2071017761), resourceCulture);
    }

    internal static string ZWNKWHLWW3() {
        return GetResourceManager().GetString(StringTable.Get(2071017816), resourceCulture);
    }

    internal static string ZWNKWHLWW4() {
        return GetResourceManager().GetString(StringTable.Get(2071017840), resourceCulture);
    }

    internal static string ZWNKWHLWW5() {
        return GetResourceManager().GetString(StringTable.Get(2071017825), resourceCulture);
    }

    internal static string ZWNKWHOFF() {
        return GetResourceManager().GetString(StringTable.Get(2071018142), resourceCulture);
    }

    internal static string ZWNKWHOFFH() {
        return GetResourceManager().GetString(StringTable.Get(2071018122), resourceCulture);
    }

    internal static string ZWNKWHOFFH2() {
        return GetResourceManager().GetString(StringTable.Get(2071018144), resourceCulture);
    }

    internal static string ZWNKWHOFFH3() {
        return GetResourceManager().GetString(StringTable.Get(2071018207), resourceCulture);
    }

    internal static string ZWNKWHOFFH4() {
        return GetResourceManager().GetString(StringTable.Get(2071018186), resourceCulture);
    }

    internal static string ZWNKWHOFFH5() {
        return GetResourceManager().GetString(StringTable.Get(2071018234), resourceCulture);
    }

    internal static string ZWNKWHOFFH6() {
        return GetResourceManager().GetString(StringTable.Get(2071018219), resourceCulture);
    }

    internal static string ZWNKWHSMLH() {
        return GetResourceManager().GetString(StringTable.Get(2071017986), resourceCulture);
    }

    internal static string ZWNKWHSMLH1() {
        return GetResourceManager().GetString(StringTable.Get(2071018047), resourceCulture);
    }

    internal static string ZWNKWHSMLH2() {
        return GetResourceManager().GetString(StringTable.Get(2071018026), resourceCulture);
    }

    internal static string ZWNKWHSMLH3() {
        return GetResourceManager().GetString(StringTable.Get(2071018049), resourceCulture);
    }

    internal static string ZWNKWHSMLH4() {
        return GetResourceManager().GetString(StringTable.Get(2071018109), resourceCulture);
    }

    internal static string ZWRH() {
        return GetResourceManager().GetString(StringTable.Get(2071018388), resourceCulture);
    }

    internal static string ZWRH1() {
        return GetResourceManager().GetString(StringTable.Get(2071018380), resourceCulture);
    }

    internal static string ZWRH2() {
        return GetResourceManager().GetString(StringTable.Get(2071018430), resourceCulture);
    }

    internal static string ZWRH3() {
        return GetResourceManager().GetString(StringTable.Get(2071018452), resourceCulture);
    }

    internal static string ZWRH4() {
        return GetResourceManager().GetString(StringTable.Get(2071018433), resourceCulture);
    }

    internal static string ZWRH5() {
        return GetResourceManager().GetString(StringTable.Get(2071018495), resourceCulture);
    }

    internal static string ZWRHHOVER() {
        return GetResourceManager().GetString(StringTable.Get(2071018261), resourceCulture);
    }

    internal static string ZWRHHOVER1() {
        return GetResourceManager().GetString(StringTable.Get(2071018253), resourceCulture);
    }

    internal static string ZWRHHOVER2() {
        return GetResourceManager().GetString(StringTable.Get(2071018278), resourceCulture);
    }

    internal static string ZWRHHOVER3() {
        return GetResourceManager().GetString(StringTable.Get(2071018322), resourceCulture);
    }

    internal static string ZWRHHOVER4() {
        return GetResourceManager().GetString(StringTable.Get(2071018317), resourceCulture);
    }

    internal static string ZWRHHOVER56() {
        return GetResourceManager().GetString(StringTable.Get(2071018362), resourceCulture);
    }

    internal static string ZWSH() {
        return GetResourceManager().GetString(StringTable.Get(2071020695), resourceCulture);
    }

    internal static string ZWSH1() {
        return GetResourceManager().GetString(StringTable.Get(2071020674), resourceCulture);
    }

    internal static string ZWSH2() {
        return GetResourceManager().GetString(StringTable.Get(2071020728), resourceCulture);
    }

    internal static string ZWSH3() {
        return GetResourceManager().GetString(StringTable.Get(2071020713), resourceCulture);
    }

    internal static string ZWSH4() {
        return GetResourceManager().GetString(StringTable.Get(2071020741), resourceCulture);
    }

    internal static string ZWSH5() {
        return GetResourceManager().GetString(StringTable.Get(2071020797), resourceCulture);
    }

    internal static string ZWSH56() {
        return GetResourceManager().GetString(StringTable.Get(2071020777), resourceCulture);
    }

    internal static string ZWSHOH() {
        return GetResourceManager().GetString(StringTable.Get(2071020548), resourceCulture);
    }

    internal static string ZWSHOH1() {
        return GetResourceManager().GetString(StringTable.Get(2071020554), resourceCulture);
    }

    internal static string ZWSHOH2() {
        return GetResourceManager().GetString(StringTable.Get(2071020580), resourceCulture);
    }

    internal static string ZWSHOH3() {
        return GetResourceManager().GetString(StringTable.Get(2071020636), resourceCulture);
    }

    internal static string ZWSHOH4() {
        return GetResourceManager().GetString(StringTable.Get(2071020661), resourceCulture);
    }

    internal static string ZWSHOH5() {
        return GetResourceManager().GetString(StringTable.Get(2071020653), resourceCulture);
    }

    internal static string ZWSHOV() {
        return GetResourceManager().GetString(StringTable.Get(2071020932), resourceCulture);
    }

    internal static string ZWSHOV1() {
        return GetResourceManager().GetString(StringTable.Get(2071020988), resourceCulture);
    }

    internal static string ZWSHOV3() {
        return GetResourceManager().GetString(StringTable.Get(2071020968), resourceCulture);
    }

    internal static string ZWSHOV4() {
        return GetResourceManager().GetString(StringTable.Get(2071020999), resourceCulture);
    }

    internal static string ZWSHOV5() {
        return GetResourceManager().GetString(StringTable.Get(2071021048), resourceCulture);
    }

    internal static string ZWSHOW() {
        return GetResourceManager().GetString(StringTable.Get(2071020821), resourceCulture);
    }

    internal static string ZWSHOW1() {
        return GetResourceManager().GetString(StringTable.Get(2071020813), resourceCulture);
    }

    internal static string ZWSHOW3() {
        return GetResourceManager().GetString(StringTable.Get(2071020832), resourceCulture);
    }

    internal static string ZWSHOW4() {
        return GetResourceManager().GetString(StringTable.Get(2071020889), resourceCulture);
    }

    internal static string ZWSHOW5() {
        return GetResourceManager().GetString(StringTable.Get(2071020918), resourceCulture);
    }

    internal static string ZWSHOW6() {
        return GetResourceManager().GetString(StringTable.Get(2071020910), resourceCulture);
    }

    internal static string ZWWHOH() {
        return GetResourceManager().GetString(StringTable.Get(2071021208), resourceCulture);
    }

    internal static string ZWWHOH2() {
        return GetResourceManager().GetString(StringTable.Get(2071021234), resourceCulture);
    }

    internal static string ZWWHOH3() {
        return GetResourceManager().GetString(StringTable.Get(2071021225), resourceCulture);
    }

    internal static string ZWWHOH4() {
        return GetResourceManager().GetString(StringTable.Get(2071021263), resourceCulture);
    }

    internal static string ZWWHOH5() {
        return GetResourceManager().GetString(StringTable.Get(2071021281), resourceCulture);
    }

    internal static string ZWWHOH53() {
        return GetResourceManager().GetString(StringTable.Get(2071021080), resourceCulture);
    }

    internal static string ZWWHOH56() {
        return GetResourceManager().GetString(StringTable.Get(2071021111), resourceCulture);
    }

    internal static string ZWWHOH57() {
        return GetResourceManager().GetString(StringTable.Get(2071021096), resourceCulture);
    }

    internal static string ZWWHOH8() {
        return GetResourceManager().GetString(StringTable.Get(2071021126), resourceCulture);
    }

    internal static string ZWWHOHKH69() {
        return GetResourceManager().GetString(StringTable.Get(2071021180), resourceCulture);
    }

    internal static string ZWWOW() {
        return GetResourceManager().GetString(StringTable.Get(2071021462), resourceCulture);
    }

    internal static string ZWWOW1() {
        return GetResourceManager().GetString(StringTable.Get(2071021440), resourceCulture);
    }

    internal static string ZWWOW23() {
        return GetResourceManager().GetString(StringTable.Get(2071021490), resourceCulture);
    }

    internal static string ZWWOW234() {
        return GetResourceManager().GetString(StringTable.Get(2071021484), resourceCulture);
    }

    internal static string ZWWOW6() {
        return GetResourceManager().GetString(StringTable.Get(2071021528), resourceCulture);
    }

    internal static string ZWWOW8() {
        return GetResourceManager().GetString(StringTable.Get(2071021519), resourceCulture);
    }

    internal static string ZWWOW9() {
        return GetResourceManager().GetString(StringTable.Get(2071021567), resourceCulture);
    }

    internal static string ZWWOW95() {
        return GetResourceManager().GetString(StringTable.Get(2071021544), resourceCulture);
    }

    internal static string ZWWOWOH4() {
        return GetResourceManager().GetString(StringTable.Get(2071021315), resourceCulture);
    }

    internal static string ZWWOWOH5() {
        return GetResourceManager().GetString(StringTable.Get(2071021370), resourceCulture);
    }

    internal static string ZWWOWOH56() {
        return GetResourceManager().GetString(StringTable.Get(2071021392), resourceCulture);
    }

    internal static string ZWWOWOH6() {
        return GetResourceManager().GetString(StringTable.Get(2071021379), resourceCulture);
    }

    internal static string ZWWOWOH7() {
        return GetResourceManager().GetString(StringTable.Get(2071021438), resourceCulture);
    }

    internal static string ZWWOWOH9() {
        return GetResourceManager().GetString(StringTable.Get(2071021418), resourceCulture);
    }

    internal static string ZWWOWOHOFF() {
        return GetResourceManager().GetString(StringTable.Get(2071019675), resourceCulture);
    }

    internal static string ZWWOWOHOFF4() {
        return GetResourceManager().GetString(StringTable.Get(2071019696), resourceCulture);
    }

    internal static string ZWWOWOHOFF5() {
        return GetResourceManager().GetString(StringTable.Get(2071019695), resourceCulture);
    }

    internal static string ZWWOWOHOFF6() {
        return GetResourceManager().GetString(StringTable.Get(2071019738), resourceCulture);
    }

    internal static string ZWWOWOHOFF59() {
        return GetResourceManager().GetString(StringTable.Get(2071019760), resourceCulture);
    }

    internal static string ZWWOWOHOFF9() {
        return GetResourceManager().GetString(StringTable.Get(2071019758), resourceCulture);
    }

    internal static string ZWWOWOHON() {
        return GetResourceManager().GetString(StringTable.Get(2071019547), resourceCulture);
    }

    internal static string ZWWOWOHON4() {
        return GetResourceManager().GetString(StringTable.Get(2071019580), resourceCulture);
    }

    internal static string ZWWOWOHON5() {
        return GetResourceManager().GetString(StringTable.Get(2071019562), resourceCulture);
    }

    internal static string ZWWOWOHON6() {
        return GetResourceManager().GetString(StringTable.Get(2071019586), resourceCulture);
    }

    internal static string ZWWOWOHON67() {
        return GetResourceManager().GetString(StringTable.Get(2071019640), resourceCulture);
    }

    internal static string ZWWOWOHON6789() {
        return GetResourceManager().GetString(StringTable.Get(2071019627), resourceCulture);
    }

    internal static string ZWWRWOW() {
        return GetResourceManager().GetString(StringTable.Get(2071019904), resourceCulture);
    }

    internal static string ZWWRWOW13() {
        return GetResourceManager().GetString(StringTable.Get(2071019955), resourceCulture);
    }

    internal static string ZWWRWOW3() {
        return GetResourceManager().GetString(StringTable.Get(2071019951), resourceCulture);
    }

    internal static string ZWWRWOW4() {
        return GetResourceManager().GetString(StringTable.Get(2071019992), resourceCulture);
    }

    internal static string ZWWRWOW5() {
        return GetResourceManager().GetString(StringTable.Get(2071019979), resourceCulture);
    }

    internal static string ZWWRWOW6() {
        return GetResourceManager().GetString(StringTable.Get(2071020007), resourceCulture);
    }

    internal static string ZWWRWOWL() {
        return GetResourceManager().GetString(StringTable.Get(2071019794), resourceCulture);
    }

    internal static string ZWWRWOWL1() {
        return GetResourceManager().GetString(StringTable.Get(2071019779), resourceCulture);
    }

    internal static string ZWWRWOWL13() {
        return GetResourceManager().GetString(StringTable.Get(2071019837), resourceCulture);
    }

    internal static string ZWWRWOWL3() {
        return GetResourceManager().GetString(StringTable.Get(2071019823), resourceCulture);
    }

    internal static string ZWWRWOWL4() {
        return GetResourceManager().GetString(StringTable.Get(2071019867), resourceCulture);
    }

    internal static string ZWWRWOWL5() {
        return GetResourceManager().GetString(StringTable.Get(2071019890), resourceCulture);
    }

    internal static string ZWWRWOWL6() {
        return GetResourceManager().GetString(StringTable.Get(2071019887), resourceCulture);
    }

    internal static string ZWWRWOWSM() {
        return GetResourceManager().GetString(StringTable.Get(2071020167), resourceCulture);
    }

    internal static string ZWWRWOWSM1() {
        return GetResourceManager().GetString(StringTable.Get(2071020208), resourceCulture);
    }

    internal static string ZWWRWOWSM13() {
        return GetResourceManager().GetString(StringTable.Get(2071020199), resourceCulture);
    }

    internal static string ZWWRWOWSM3() {
        return GetResourceManager().GetString(StringTable.Get(2071020243), resourceCulture);
    }

    internal static string ZWWRWOWSM4() {
        return GetResourceManager().GetString(StringTable.Get(2071020277), resourceCulture);
    }

    internal static string ZWWRWOWSM5() {
        return GetResourceManager().GetString(StringTable.Get(2071020258), resourceCulture);
    }

    internal static string ZWWRWOWSML() {
        return GetResourceManager().GetString(StringTable.Get(2071020036), resourceCulture);
    }

    internal static string ZWWRWOWSMLH() {
        return GetResourceManager().GetString(StringTable.Get(2071020085), resourceCulture);
    }

    internal static string ZWWRWOWSMLH35() {
        return GetResourceManager().GetString(StringTable.Get(2071020068), resourceCulture);
    }

    internal static string ZWWRWOWSMLH4() {
        return GetResourceManager().GetString(StringTable.Get(2071020112), resourceCulture);
    }

    internal static string ZWWRWOWSMLH5() {
        return GetResourceManager().GetString(StringTable.Get(2071020108), resourceCulture);
    }

    internal static string ZWWRWOWSMLH56() {
        return GetResourceManager().GetString(StringTable.Get(2071020153), resourceCulture);
    }

    internal static string ZWWRWOWV() {
        return GetResourceManager().GetString(StringTable.Get(2071020436), resourceCulture);
    }

    internal static string ZWWRWOWVH() {
        return GetResourceManager().GetString(StringTable.Get(2071020417), resourceCulture);
    }

    internal static string ZWWRWOWVH1() {
        return GetResourceManager().GetString(StringTable.Get(2071020479), resourceCulture);
    }

    internal static string ZWWRWOWVH3() {
        return GetResourceManager().GetString(StringTable.Get(2071020458), resourceCulture);
    }

    internal static string ZWWRWOWVH4() {
        return GetResourceManager().GetString(StringTable.Get(2071020483), resourceCulture);
    }

    internal static string ZWWRWOWVH5() {
        return GetResourceManager().GetString(StringTable.Get(2071020540), resourceCulture);
    }

    internal static string ZWWRWOWVH6() {
        return GetResourceManager().GetString(StringTable.Get(2071020520), resourceCulture);
    }

    internal static string ZWWRWOWVW() {
        return GetResourceManager().GetString(StringTable.Get(2071020318), resourceCulture);
    }

    internal static string ZWWRWOWVW1() {
        return GetResourceManager().GetString(StringTable.Get(2071020297), resourceCulture);
    }

    internal static string ZWWRWOWVW3() {
        return GetResourceManager().GetString(StringTable.Get(2071020327), resourceCulture);
    }

    internal static string ZWWRWOWVW4() {
        return GetResourceManager().GetString(StringTable.Get(2071020374), resourceCulture);
    }

    internal static string ZWWRWOWVW5() {
        return GetResourceManager().GetString(StringTable.Get(2071020352), resourceCulture);
    }

    internal static string ZWWRWOWVW6() {
        return GetResourceManager().GetString(StringTable.Get(2071020413), resourceCulture);
    }

    internal static string ZWWRWOWVW7() {
        return GetResourceManager().GetString(StringTable.Get(2071020392), resourceCulture);
    }

    internal static string ZWWRWSLH() {
        return GetResourceManager().GetString(StringTable.Get(2071022726), resourceCulture);
    }

    internal static string ZWWRWSLH13() {
        return GetResourceManager().GetString(StringTable.Get(2071022777), resourceCulture);
    }

    internal static string ZWWRWSLH3() {
        return GetResourceManager().GetString(StringTable.Get(2071022803), resourceCulture);
    }

    internal static string ZWWRWSLH4() {
        return GetResourceManager().GetString(StringTable.Get(2071022799), resourceCulture);
    }

    internal static string ZWWRWSLH5() {
        return GetResourceManager().GetString(StringTable.Get(2071022829), resourceCulture);
    }

    internal static string ZWWRWSLOHO() {
        return GetResourceManager().GetString(StringTable.Get(2071022605), resourceCulture);
    }

    internal static string ZWWRWSLOHO1() {
        return GetResourceManager().GetString(StringTable.Get(2071022627), resourceCulture);
    }

    internal static string ZWWRWSLOHO3() {
        return GetResourceManager().GetString(StringTable.Get(2071022685), resourceCulture);
    }

    internal static string ZWWRWSLOHO4() {
        return GetResourceManager().GetString(StringTable.Get(2071022670), resourceCulture);
    }

    internal static string ZWWRWSLOHO5() {
        return GetResourceManager().GetString(StringTable.Get(2071022718), resourceCulture);
    }

    internal static string ZWWRWSLOHO56() {
        return GetResourceManager().GetString(StringTable.Get(2071022696), resourceCulture);
    }

    internal static string ZWWRWSML() {
        return GetResourceManager().GetString(StringTable.Get(2071022982), resourceCulture);
    }

    internal static string ZWWRWSML3() {
        return GetResourceManager().GetString(StringTable.Get(2071023039), resourceCulture);
    }

    internal static string ZWWRWSML4() {
        return GetResourceManager().GetString(StringTable.Get(2071023057), resourceCulture);
    }

    internal static string ZWWRWSML5() {
        return GetResourceManager().GetString(StringTable.Get(2071023053), resourceCulture);
    }

    internal static string ZWWRWSML56() {
        return GetResourceManager().GetString(StringTable.Get(2071023077), resourceCulture);
    }

    internal static string ZWWRWSMLH() {
        return GetResourceManager().GetString(StringTable.Get(2071022877), resourceCulture);
    }

    internal static string ZWWRWSMLH1() {
        return GetResourceManager().GetString(StringTable.Get(2071022896), resourceCulture);
    }

    internal static string ZWWRWSMLH2() {
        return GetResourceManager().GetString(StringTable.Get(2071022933), resourceCulture);
    }

    internal static string ZWWRWSMLH3() {
        return GetResourceManager().GetString(StringTable.Get(2071022926), resourceCulture);
    }

    internal static string ZWWRWSMLH5() {
        return GetResourceManager().GetString(StringTable.Get(2071022946), resourceCulture);
    }

    internal static string ZWWRWSMLHO() {
        return GetResourceManager().GetString(StringTable.Get(2071023233), resourceCulture);
    }

    internal static string ZWWRWSMLHO1() {
        return GetResourceManager().GetString(StringTable.Get(2071023290), resourceCulture);
    }

    internal static string ZWWRWSMLHO3() {
        return GetResourceManager().GetString(StringTable.Get(2071023326), resourceCulture);
    }

    internal static string ZWWRWSMLHO4() {
        return GetResourceManager().GetString(StringTable.Get(2071023348), resourceCulture);
    }

    internal static string ZWWRWSMLHO5() {
        return GetResourceManager().GetString(StringTable.Get(2071023338), resourceCulture);
    }

    internal static string ZWWRWSMLLO() {
        return GetResourceManager().GetString(StringTable.Get(2071023156), resourceCulture);
    }

    internal static string ZWWRWSMLLO3() {
        return GetResourceManager().GetString(StringTable.Get(2071023190), resourceCulture);
    }

    internal static string ZWWRWSMLLO5() {
        return GetResourceManager().GetString(StringTable.Get(2071023221), resourceCulture);
    }

    internal static string ZWWRWSMLOH() {
        return GetResourceManager().GetString(StringTable.Get(2071023511), resourceCulture);
    }

    internal static string ZWWRWSMLOH3() {
        return GetResourceManager().GetString(StringTable.Get(2071023545), resourceCulture);
    }

    internal static string ZWWRWSMLOH4() {
        return GetResourceManager().GetString(StringTable.Get(2071023581), resourceCulture);
    }

    internal static string ZWWRWSMLOH5() {
        return GetResourceManager().GetString(StringTable.Get(2071023613), resourceCulture);
    }

    internal static string ZWWRWSMLOL() {
        return GetResourceManager().GetString(StringTable.Get(2071023379), resourceCulture);
    }

    internal static string ZWWRWSMLOL3() {
        return GetResourceManager().GetString(StringTable.Get(2071023415), resourceCulture);
    }

    internal static string ZWWRWSMLOL4() {
        return GetResourceManager().GetString(StringTable.Get(2071023440), resourceCulture);
    }

    internal static string ZWWRWSMLOL5() {
        return GetResourceManager().GetString(StringTable.Get(2071023486), resourceCulture);
    }

    internal static string ZWWRWWLH() {
        return GetResourceManager().GetString(StringTable.Get(2071021714), resourceCulture);
    }

    internal static string ZWWRWWLH13() {
        return GetResourceManager().GetString(StringTable.Get(2071021758), resourceCulture);
    }

    internal static string ZWWRWWLH3() {
        return GetResourceManager().GetString(StringTable.Get(2071021776), resourceCulture);
    }

    internal static string ZWWRWWLH4() {
        return GetResourceManager().GetString(StringTable.Get(2071021813), resourceCulture);
    }

    internal static string ZWWRWWLH5() {
        return GetResourceManager().GetString(StringTable.Get(2071021794), resourceCulture);
    }

    internal static string ZWWRWWLHO() {
        return GetResourceManager().GetString(StringTable.Get(2071021593), resourceCulture);
    }

    internal static string ZWWRWWLHO1() {
        return GetResourceManager().GetString(StringTable.Get(2071021619), resourceCulture);
    }

    internal static string ZWWRWWLHO3() {
        return GetResourceManager().GetString(StringTable.Get(2071021611), resourceCulture);
    }

    internal static string ZWWRWWLHO4() {
        return GetResourceManager().GetString(StringTable.Get(2071021635), resourceCulture);
    }

    internal static string ZWWRWWLHO5() {
        return GetResourceManager().GetString(StringTable.Get(2071021695), resourceCulture);
    }

    internal static string ZWWRWWLHO6() {
        return GetResourceManager().GetString(StringTable.Get(2071021968), resourceCulture);
    }

    internal static string ZWWRWWLHO7() {
        return GetResourceManager().GetString(StringTable.Get(2071021966), resourceCulture);
    }

    internal static string ZWWRWWLHO8() {
        return GetResourceManager().GetString(StringTable.Get(2071021988), resourceCulture);
    }

    internal static string ZWWRWWLHO9() {
        return GetResourceManager().GetString(StringTable.Get(2071022035), resourceCulture);
    }

    internal static string ZWWRWWLHOA() {
        return GetResourceManager().GetString(StringTable.Get(2071022025), resourceCulture);
    }

    internal static string ZWWRWWLHOB() {
        return GetResourceManager().GetString(StringTable.Get(2071022053), resourceCulture);
    }

    internal static string ZWWRWWO() {
        return GetResourceManager().GetString(StringTable.Get(2071021847), resourceCulture);
    }

    internal static string ZWWRWWO1() {
        return GetResourceManager().GetString(StringTable.Get(2071021827), resourceCulture);
    }

    internal static string ZWWRWWO3() {
        return GetResourceManager().GetString(StringTable.Get(2071021881), resourceCulture);
    }

    internal static string ZWWRWWO34() {
        return GetResourceManager().GetString(StringTable.Get(2071021904), resourceCulture);
    }

    internal static string ZWWRWWO5() {
        return GetResourceManager().GetString(StringTable.Get(2071021903), resourceCulture);
    }

    internal static string ZWWRWWO56() {
        return GetResourceManager().GetString(StringTable.Get(2071021921), resourceCulture);
    }

    internal static string ZWWRWWOH() {
        return GetResourceManager().GetString(StringTable.Get(2071022215), resourceCulture);
    }

    internal static string ZWWRWWOH3() {
        return GetResourceManager().GetString(StringTable.Get(2071022245), resourceCulture);
    }

    internal static string ZWWRWWOH4() {
        return GetResourceManager().GetString(StringTable.Get(2071022296), resourceCulture);
    }

    internal static string ZWWRWWOH5() {
        return GetResourceManager().GetString(StringTable.Get(2071022333), resourceCulture);
    }

    internal static string ZWWRWWOHO() {
        return GetResourceManager().GetString(StringTable.Get(2071022099), resourceCulture);
    }

    internal static string ZWWRWWOHO3() {
        return GetResourceManager().GetString(StringTable.Get(2071022130), resourceCulture);
    }

    internal static string ZWWRWWOHO4() {
        return GetResourceManager().GetString(StringTable.Get(2071022165), resourceCulture);
    }

    internal static string ZWWRWWOHO5() {
        return GetResourceManager().GetString(StringTable.Get(2071022159), resourceCulture);
    }

    internal static string ZWWRWWOHO6() {
        return GetResourceManager().GetString(StringTable.Get(2071022184), resourceCulture);
    }

    internal static string ZWWRWWOWLM() {
        return GetResourceManager().GetString(StringTable.Get(2071022467), resourceCulture);
    }

    internal static string ZWWRWWOWLM1() {
        return GetResourceManager().GetString(StringTable.Get(2071022527), resourceCulture);
    }

    internal static string ZWWRWWOWLM3() {
        return GetResourceManager().GetString(StringTable.Get(2071022550), resourceCulture);
    }

    internal static string ZWWRWWOWLM4() {
        return GetResourceManager().GetString(StringTable.Get(2071022531), resourceCulture);
    }

    internal static string ZWWRWWOWLM5() {
        return GetResourceManager().GetString(StringTable.Get(2071022584), resourceCulture);
    }

    internal static string ZWWRWWOWLM6() {
        return GetResourceManager().GetString(StringTable.Get(2071022571), resourceCulture);
    }

    internal static string ZWWRWWOWLO() {
        return GetResourceManager().GetString(StringTable.Get(2071022349), resourceCulture);
    }

    internal static string ZWWRWWOWLO1() {
        return GetResourceManager().GetString(StringTable.Get(2071022395), resourceCulture);
    }

    internal static string ZWWRWWOWLO3() {
        return GetResourceManager().GetString(StringTable.Get(2071022418), resourceCulture);
    }

    internal static string ZWWRWWOWLO5() {
        return GetResourceManager().GetString(StringTable.Get(2071022403), resourceCulture);
    }
}
