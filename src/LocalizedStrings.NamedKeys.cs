internal sealed partial class LocalizedStrings {
    /// <summary>
    /// Returns the string whose resource key is AboutCaption. nameof turns the member name into
    /// that key at compile time, so renaming the method with a refactoring tool also renames the
    /// key it asks for; the entry in the resources must then be renamed to match.
    /// </summary>
    internal static string AboutCaption() {
        // The lookup runs again on every call and nothing here keeps the result, so each call
        // reflects the culture that resourceCulture holds at that moment.
        return GetResourceManager().GetString(nameof(AboutCaption), resourceCulture);
    }

    /// <summary>
    /// AboutComponentsText, AboutFrameworkText and AboutSystemText are three separate keys, so each
    /// can be translated or changed on its own.
    /// </summary>
    internal static string AboutComponentsText() {
        return GetResourceManager().GetString(nameof(AboutComponentsText), resourceCulture);
    }

    internal static string AboutFrameworkText() {
        return GetResourceManager().GetString(nameof(AboutFrameworkText), resourceCulture);
    }

    /// <summary>
    /// Whatever text is stored as AboutLink comes back as it is; nothing here checks, trims or
    /// reformats it.
    /// </summary>
    internal static string AboutLink() {
        return GetResourceManager().GetString(nameof(AboutLink), resourceCulture);
    }

    internal static string AboutSystemText() {
        return GetResourceManager().GetString(nameof(AboutSystemText), resourceCulture);
    }

    /// <summary>
    /// AboutTitle and AboutCaption are distinct keys even though both belong to the About family,
    /// so changing one leaves the other alone.
    /// </summary>
    internal static string AboutTitle() {
        return GetResourceManager().GetString(nameof(AboutTitle), resourceCulture);
    }

    /// <summary>
    /// The name marks this as a format string. A caller that hands it to string.Format must supply
    /// at least as many arguments as the stored text has numbered placeholders, or string.Format
    /// throws a FormatException at run time.
    /// </summary>
    internal static string AboutVersionFormat() {
        return GetResourceManager().GetString(nameof(AboutVersionFormat), resourceCulture);
    }

    /// <summary>
    /// Add, AddButton, AddLabel and the Main_Add property each read their own key, so the same word
    /// can be phrased differently in each place it appears.
    /// </summary>
    internal static string Add() {
        return GetResourceManager().GetString(nameof(Add), resourceCulture);
    }

    /// <summary>
    /// Shares its AcceleratorTip suffix with DeleteAcceleratorTip and FindAcceleratorTip; the three
    /// are separate entries and are looked up independently.
    /// </summary>
    internal static string AddAcceleratorTip() {
        return GetResourceManager().GetString(nameof(AddAcceleratorTip), resourceCulture);
    }

    internal static string AddButton() {
        return GetResourceManager().GetString(nameof(AddButton), resourceCulture);
    }

    /// <summary>
    /// AddComment and AddCommentMessage form a name pair, but each is fetched by its own call with
    /// its own key.
    /// </summary>
    internal static string AddComment() {
        return GetResourceManager().GetString(nameof(AddComment), resourceCulture);
    }

    internal static string AddCommentMessage() {
        return GetResourceManager().GetString(nameof(AddCommentMessage), resourceCulture);
    }

    /// <summary>
    /// AddElement and AddElementMessage are separate from EditorXmlAddElement further down; editing
    /// the text of one does not change the others.
    /// </summary>
    internal static string AddElement() {
        return GetResourceManager().GetString(nameof(AddElement), resourceCulture);
    }

    internal static string AddElementMessage() {
        return GetResourceManager().GetString(nameof(AddElementMessage), resourceCulture);
    }

    /// <summary>
    /// The key is the full member name AddLabel, so it must not be confused with the shorter Add
    /// key.
    /// </summary>
    internal static string AddLabel() {
        return GetResourceManager().GetString(nameof(AddLabel), resourceCulture);
    }

    /// <summary>
    /// AddResourceMessage and AddResourceTitle pair up by name; each reads its own entry, so one
    /// can be present while the other is missing.
    /// </summary>
    internal static string AddResourceMessage() {
        return GetResourceManager().GetString(nameof(AddResourceMessage), resourceCulture);
    }

    internal static string AddResourceTitle() {
        return GetResourceManager().GetString(nameof(AddResourceTitle), resourceCulture);
    }

    /// <summary>
    /// AddSize, AddSizeTitle and AddSizeTooltip make a trio of keys that share a stem; renaming the
    /// stem means renaming all three methods and their three resource entries.
    /// </summary>
    internal static string AddSize() {
        return GetResourceManager().GetString(nameof(AddSize), resourceCulture);
    }

    internal static string AddSizeTitle() {
        return GetResourceManager().GetString(nameof(AddSizeTitle), resourceCulture);
    }

    internal static string AddSizeTooltip() {
        return GetResourceManager().GetString(nameof(AddSizeTooltip), resourceCulture);
    }

    /// <summary>
    /// AddStringButton is a separate key from AddButton, so the two buttons can carry different
    /// wording.
    /// </summary>
    internal static string AddStringButton() {
        return GetResourceManager().GetString(nameof(AddStringButton), resourceCulture);
    }

    /// <summary>
    /// AddTranslationPrompt and AddTranslationTitle share a stem with TranslationExists and
    /// TranslationsGroup later in the class; all four are independent lookups.
    /// </summary>
    internal static string AddTranslationPrompt() {
        return GetResourceManager().GetString(nameof(AddTranslationPrompt), resourceCulture);
    }

    internal static string AddTranslationTitle() {
        return GetResourceManager().GetString(nameof(AddTranslationTitle), resourceCulture);
    }

    /// <summary>
    /// AltHeader sits alongside KeyHeader, ShiftHeader, VirtualKeyHeader and NoInvertHeader, which
    /// are all fetched the same way under their own names.
    /// </summary>
    internal static string AltHeader() {
        return GetResourceManager().GetString(nameof(AltHeader), resourceCulture);
    }

    /// <summary>
    /// aof, aog, aoh, aoi, aoj and aok follow the same pattern: the key is the member's own name,
    /// so the resource file must hold entries spelled exactly like these members, lowercase
    /// included.
    /// </summary>
    internal static string aof() {
        return GetResourceManager().GetString(nameof(aof), resourceCulture);
    }

    internal static string aog() {
        return GetResourceManager().GetString(nameof(aog), resourceCulture);
    }

    internal static string aoh() {
        return GetResourceManager().GetString(nameof(aoh), resourceCulture);
    }

    internal static string aoi() {
        return GetResourceManager().GetString(nameof(aoi), resourceCulture);
    }

    internal static string aoj() {
        return GetResourceManager().GetString(nameof(aoj), resourceCulture);
    }

    internal static string aok() {
        return GetResourceManager().GetString(nameof(aok), resourceCulture);
    }

    /// <summary>
    /// apl, apm, apn, apq and apt are looked up verbatim by their member names; renaming any of
    /// them without renaming its resource entry leaves the lookup without a match.
    /// </summary>
    internal static string apl() {
        return GetResourceManager().GetString(nameof(apl), resourceCulture);
    }

    internal static string apm() {
        return GetResourceManager().GetString(nameof(apm), resourceCulture);
    }

    internal static string apn() {
        return GetResourceManager().GetString(nameof(apn), resourceCulture);
    }

    internal static string apq() {
        return GetResourceManager().GetString(nameof(apq), resourceCulture);
    }

    internal static string apt() {
        return GetResourceManager().GetString(nameof(apt), resourceCulture);
    }

    /// <summary>
    /// aqj through aqm each read the entry whose name equals the member's name.
    /// </summary>
    internal static string aqj() {
        return GetResourceManager().GetString(nameof(aqj), resourceCulture);
    }

    internal static string aqk() {
        return GetResourceManager().GetString(nameof(aqk), resourceCulture);
    }

    internal static string aql() {
        return GetResourceManager().GetString(nameof(aql), resourceCulture);
    }

    internal static string aqm() {
        return GetResourceManager().GetString(nameof(aqm), resourceCulture);
    }

    /// <summary>
    /// Ascii is kept apart from Unicode, UnicodeUtf16, Hex and HexBytes; each of these keys is
    /// fetched on its own.
    /// </summary>
    internal static string Ascii() {
        return GetResourceManager().GetString(nameof(Ascii), resourceCulture);
    }

    /// <summary>
    /// asd, asi, asj and ask read entries under their exact member names, one lookup per call.
    /// </summary>
    internal static string asd() {
        return GetResourceManager().GetString(nameof(asd), resourceCulture);
    }

    internal static string asi() {
        return GetResourceManager().GetString(nameof(asi), resourceCulture);
    }

    internal static string asj() {
        return GetResourceManager().GetString(nameof(asj), resourceCulture);
    }

    internal static string ask() {
        return GetResourceManager().GetString(nameof(ask), resourceCulture);
    }

    /// <summary>
    /// The key AskDiscardReadOnly is separate from DiscardChangesTitle, so the body and the caption
    /// of such a question come from two entries.
    /// </summary>
    internal static string AskDiscardReadOnly() {
        return GetResourceManager().GetString(nameof(AskDiscardReadOnly), resourceCulture);
    }

    /// <summary>
    /// AskRevertAll and AskRevertAllTitle pair up by name and are distinct from
    /// MenuResourceRevertAll, which reads yet another key.
    /// </summary>
    internal static string AskRevertAll() {
        return GetResourceManager().GetString(nameof(AskRevertAll), resourceCulture);
    }

    internal static string AskRevertAllTitle() {
        return GetResourceManager().GetString(nameof(AskRevertAllTitle), resourceCulture);
    }

    /// <summary>
    /// AskSaveChanges and AskSaveChangesTitle share a stem; each call performs its own lookup.
    /// </summary>
    internal static string AskSaveChanges() {
        return GetResourceManager().GetString(nameof(AskSaveChanges), resourceCulture);
    }

    internal static string AskSaveChangesTitle() {
        return GetResourceManager().GetString(nameof(AskSaveChangesTitle), resourceCulture);
    }

    /// <summary>
    /// asl through asq each use their own name as the key; the set is only as complete as the
    /// resource file's matching entries.
    /// </summary>
    internal static string asl() {
        return GetResourceManager().GetString(nameof(asl), resourceCulture);
    }

    internal static string asm() {
        return GetResourceManager().GetString(nameof(asm), resourceCulture);
    }

    internal static string asn() {
        return GetResourceManager().GetString(nameof(asn), resourceCulture);
    }

    internal static string aso() {
        return GetResourceManager().GetString(nameof(aso), resourceCulture);
    }

    internal static string asp() {
        return GetResourceManager().GetString(nameof(asp), resourceCulture);
    }

    internal static string asq() {
        return GetResourceManager().GetString(nameof(asq), resourceCulture);
    }

    /// <summary>
    /// atc through atn form a run of accessors built the same way: the member name, through nameof,
    /// is the key, and resourceCulture selects the culture.
    /// </summary>
    internal static string atc() {
        return GetResourceManager().GetString(nameof(atc), resourceCulture);
    }

    internal static string atd() {
        return GetResourceManager().GetString(nameof(atd), resourceCulture);
    }

    internal static string ate() {
        return GetResourceManager().GetString(nameof(ate), resourceCulture);
    }

    internal static string atf() {
        return GetResourceManager().GetString(nameof(atf), resourceCulture);
    }

    internal static string atg() {
        return GetResourceManager().GetString(nameof(atg), resourceCulture);
    }

    internal static string ath() {
        return GetResourceManager().GetString(nameof(ath), resourceCulture);
    }

    internal static string ati() {
        return GetResourceManager().GetString(nameof(ati), resourceCulture);
    }

    internal static string atj() {
        return GetResourceManager().GetString(nameof(atj), resourceCulture);
    }

    internal static string atk() {
        return GetResourceManager().GetString(nameof(atk), resourceCulture);
    }

    internal static string atl() {
        return GetResourceManager().GetString(nameof(atl), resourceCulture);
    }

    internal static string atm() {
        return GetResourceManager().GetString(nameof(atm), resourceCulture);
    }

    internal static string atn() {
        return GetResourceManager().GetString(nameof(atn), resourceCulture);
    }

    /// <summary>
    /// atp through atz continue the same run; a key absent from the resources is discovered only
    /// when the accessor runs, not when the code compiles.
    /// </summary>
    internal static string atp() {
        return GetResourceManager().GetString(nameof(atp), resourceCulture);
    }

    internal static string atq() {
        return GetResourceManager().GetString(nameof(atq), resourceCulture);
    }

    internal static string atr() {
        return GetResourceManager().GetString(nameof(atr), resourceCulture);
    }

    internal static string ats() {
        return GetResourceManager().GetString(nameof(ats), resourceCulture);
    }

    internal static string att() {
        return GetResourceManager().GetString(nameof(att), resourceCulture);
    }

    internal static string atu() {
        return GetResourceManager().GetString(nameof(atu), resourceCulture);
    }

    internal static string atv() {
        return GetResourceManager().GetString(nameof(atv), resourceCulture);
    }

    internal static string atw() {
        return GetResourceManager().GetString(nameof(atw), resourceCulture);
    }

    internal static string atx() {
        return GetResourceManager().GetString(nameof(atx), resourceCulture);
    }

    internal static string aty() {
        return GetResourceManager().GetString(nameof(aty), resourceCulture);
    }

    internal static string atz() {
        return GetResourceManager().GetString(nameof(atz), resourceCulture);
    }

    /// <summary>
    /// aua through auz are looked up by their exact names, one fresh lookup per call.
    /// </summary>
    internal static string aua() {
        return GetResourceManager().GetString(nameof(aua), resourceCulture);
    }

    internal static string aub() {
        return GetResourceManager().GetString(nameof(aub), resourceCulture);
    }

    internal static string auc() {
        return GetResourceManager().GetString(nameof(auc), resourceCulture);
    }

    internal static string aud() {
        return GetResourceManager().GetString(nameof(aud), resourceCulture);
    }

    internal static string aue() {
        return GetResourceManager().GetString(nameof(aue), resourceCulture);
    }

    internal static string auf() {
        return GetResourceManager().GetString(nameof(auf), resourceCulture);
    }

    internal static string aug() {
        return GetResourceManager().GetString(nameof(aug), resourceCulture);
    }

    internal static string auh() {
        return GetResourceManager().GetString(nameof(auh), resourceCulture);
    }

    internal static string aui() {
        return GetResourceManager().GetString(nameof(aui), resourceCulture);
    }

    internal static string auj() {
        return GetResourceManager().GetString(nameof(auj), resourceCulture);
    }

    internal static string auk() {
        return GetResourceManager().GetString(nameof(auk), resourceCulture);
    }

    internal static string aul() {
        return GetResourceManager().GetString(nameof(aul), resourceCulture);
    }

    internal static string aum() {
        return GetResourceManager().GetString(nameof(aum), resourceCulture);
    }

    internal static string aun() {
        return GetResourceManager().GetString(nameof(aun), resourceCulture);
    }

    internal static string auo() {
        return GetResourceManager().GetString(nameof(auo), resourceCulture);
    }

    internal static string aup() {
        return GetResourceManager().GetString(nameof(aup), resourceCulture);
    }

    internal static string auq() {
        return GetResourceManager().GetString(nameof(auq), resourceCulture);
    }

    internal static string aur() {
        return GetResourceManager().GetString(nameof(aur), resourceCulture);
    }

    internal static string aus() {
        return GetResourceManager().GetString(nameof(aus), resourceCulture);
    }

    internal static string aut() {
        return GetResourceManager().GetString(nameof(aut), resourceCulture);
    }

    internal static string auu() {
        return GetResourceManager().GetString(nameof(auu), resourceCulture);
    }

    internal static string auv() {
        return GetResourceManager().GetString(nameof(auv), resourceCulture);
    }

    internal static string auw() {
        return GetResourceManager().GetString(nameof(auw), resourceCulture);
    }

    internal static string aux() {
        return GetResourceManager().GetString(nameof(aux), resourceCulture);
    }

    internal static string auy() {
        return GetResourceManager().GetString(nameof(auy), resourceCulture);
    }

    internal static string auz() {
        return GetResourceManager().GetString(nameof(auz), resourceCulture);
    }

    /// <summary>
    /// ava through avz keep the pattern; note that some neighbouring names such as avp, avv and avx
    /// have no accessor here.
    /// </summary>
    internal static string ava() {
        return GetResourceManager().GetString(nameof(ava), resourceCulture);
    }

    internal static string avb() {
        return GetResourceManager().GetString(nameof(avb), resourceCulture);
    }

    internal static string avc() {
        return GetResourceManager().GetString(nameof(avc), resourceCulture);
    }

    internal static string avd() {
        return GetResourceManager().GetString(nameof(avd), resourceCulture);
    }

    internal static string ave() {
        return GetResourceManager().GetString(nameof(ave), resourceCulture);
    }

    internal static string avf() {
        return GetResourceManager().GetString(nameof(avf), resourceCulture);
    }

    internal static string avg() {
        return GetResourceManager().GetString(nameof(avg), resourceCulture);
    }

    internal static string avh() {
        return GetResourceManager().GetString(nameof(avh), resourceCulture);
    }

    internal static string avi() {
        return GetResourceManager().GetString(nameof(avi), resourceCulture);
    }

    internal static string avj() {
        return GetResourceManager().GetString(nameof(avj), resourceCulture);
    }

    internal static string avk() {
        return GetResourceManager().GetString(nameof(avk), resourceCulture);
    }

    internal static string avl() {
        return GetResourceManager().GetString(nameof(avl), resourceCulture);
    }

    internal static string avm() {
        return GetResourceManager().GetString(nameof(avm), resourceCulture);
    }

    internal static string avn() {
        return GetResourceManager().GetString(nameof(avn), resourceCulture);
    }

    internal static string avo() {
        return GetResourceManager().GetString(nameof(avo), resourceCulture);
    }

    internal static string avq() {
        return GetResourceManager().GetString(nameof(avq), resourceCulture);
    }

    internal static string avr() {
        return GetResourceManager().GetString(nameof(avr), resourceCulture);
    }

    internal static string avs() {
        return GetResourceManager().GetString(nameof(avs), resourceCulture);
    }

    internal static string avt() {
        return GetResourceManager().GetString(nameof(avt), resourceCulture);
    }

    internal static string avu() {
        return GetResourceManager().GetString(nameof(avu), resourceCulture);
    }

    internal static string avw() {
        return GetResourceManager().GetString(nameof(avw), resourceCulture);
    }

    internal static string avy() {
        return GetResourceManager().GetString(nameof(avy), resourceCulture);
    }

    internal static string avz() {
        return GetResourceManager().GetString(nameof(avz), resourceCulture);
    }

    /// <summary>
    /// awa through awz read entries under their own names, with no caching between calls.
    /// </summary>
    internal static string awa() {
        return GetResourceManager().GetString(nameof(awa), resourceCulture);
    }

    internal static string awb() {
        return GetResourceManager().GetString(nameof(awb), resourceCulture);
    }

    internal static string awc() {
        return GetResourceManager().GetString(nameof(awc), resourceCulture);
    }

    internal static string awe() {
        return GetResourceManager().GetString(nameof(awe), resourceCulture);
    }

    internal static string awf() {
        return GetResourceManager().GetString(nameof(awf), resourceCulture);
    }

    internal static string awg() {
        return GetResourceManager().GetString(nameof(awg), resourceCulture);
    }

    internal static string awi() {
        return GetResourceManager().GetString(nameof(awi), resourceCulture);
    }

    internal static string awj() {
        return GetResourceManager().GetString(nameof(awj), resourceCulture);
    }

    internal static string awl() {
        return GetResourceManager().GetString(nameof(awl), resourceCulture);
    }

    internal static string awm() {
        return GetResourceManager().GetString(nameof(awm), resourceCulture);
    }

    internal static string awn() {
        return GetResourceManager().GetString(nameof(awn), resourceCulture);
    }

    internal static string awo() {
        return GetResourceManager().GetString(nameof(awo), resourceCulture);
    }

    internal static string awp() {
        return GetResourceManager().GetString(nameof(awp), resourceCulture);
    }

    internal static string awq() {
        return GetResourceManager().GetString(nameof(awq), resourceCulture);
    }

    internal static string awr() {
        return GetResourceManager().GetString(nameof(awr), resourceCulture);
    }

    internal static string aws() {
        return GetResourceManager().GetString(nameof(aws), resourceCulture);
    }

    internal static string awt() {
        return GetResourceManager().GetString(nameof(awt), resourceCulture);
    }

    internal static string aww() {
        return GetResourceManager().GetString(nameof(aww), resourceCulture);
    }

    internal static string awx() {
        return GetResourceManager().GetString(nameof(awx), resourceCulture);
    }

    internal static string awy() {
        return GetResourceManager().GetString(nameof(awy), resourceCulture);
    }

    internal static string awz() {
        return GetResourceManager().GetString(nameof(awz), resourceCulture);
    }

    /// <summary>
    /// axa through axz follow the same pattern; axd and axy are the ones whose use appears in
    /// InputPrompt.
    /// </summary>
    internal static string axa() {
        return GetResourceManager().GetString(nameof(axa), resourceCulture);
    }

    internal static string axb() {
        return GetResourceManager().GetString(nameof(axb), resourceCulture);
    }

    internal static string axc() {
        return GetResourceManager().GetString(nameof(axc), resourceCulture);
    }

    /// <summary>
    /// InputPrompt.ShowNumberPrompt returns this text from its validator when the input is not hex,
    /// is negative, or is not below Math.Max(1, length); PromptForm then shows it and the dialog
    /// stays open. For example, with length 0 only offset 0 passes, and with length 16 offsets 0 to
    /// F pass.
    /// </summary>
    internal static string axd() {
        return GetResourceManager().GetString(nameof(axd), resourceCulture);
    }

    internal static string axe() {
        return GetResourceManager().GetString(nameof(axe), resourceCulture);
    }

    internal static string axf() {
        return GetResourceManager().GetString(nameof(axf), resourceCulture);
    }

    internal static string axg() {
        return GetResourceManager().GetString(nameof(axg), resourceCulture);
    }

    internal static string axh() {
        return GetResourceManager().GetString(nameof(axh), resourceCulture);
    }

    internal static string axi() {
        return GetResourceManager().GetString(nameof(axi), resourceCulture);
    }

    internal static string axj() {
        return GetResourceManager().GetString(nameof(axj), resourceCulture);
    }

    internal static string axk() {
        return GetResourceManager().GetString(nameof(axk), resourceCulture);
    }

    internal static string axl() {
        return GetResourceManager().GetString(nameof(axl), resourceCulture);
    }

    internal static string axm() {
        return GetResourceManager().GetString(nameof(axm), resourceCulture);
    }

    internal static string axn() {
        return GetResourceManager().GetString(nameof(axn), resourceCulture);
    }

    internal static string axo() {
        return GetResourceManager().GetString(nameof(axo), resourceCulture);
    }

    internal static string axp() {
        return GetResourceManager().GetString(nameof(axp), resourceCulture);
    }

    internal static string axq() {
        return GetResourceManager().GetString(nameof(axq), resourceCulture);
    }

    internal static string axr() {
        return GetResourceManager().GetString(nameof(axr), resourceCulture);
    }

    internal static string axs() {
        return GetResourceManager().GetString(nameof(axs), resourceCulture);
    }

    internal static string axt() {
        return GetResourceManager().GetString(nameof(axt), resourceCulture);
    }

    internal static string axu() {
        return GetResourceManager().GetString(nameof(axu), resourceCulture);
    }

    internal static string axv() {
        return GetResourceManager().GetString(nameof(axv), resourceCulture);
    }

    internal static string axw() {
        return GetResourceManager().GetString(nameof(axw), resourceCulture);
    }

    internal static string axx() {
        return GetResourceManager().GetString(nameof(axx), resourceCulture);
    }

    /// <summary>
    /// InputPrompt.ShowNumberPrompt shows this text as the label above the text box, under the
    /// MenuEditGoTo title.
    /// </summary>
    internal static string axy() {
        return GetResourceManager().GetString(nameof(axy), resourceCulture);
    }

    internal static string axz() {
        return GetResourceManager().GetString(nameof(axz), resourceCulture);
    }

    /// <summary>
    /// aya through ayq read entries whose keys are their own member names.
    /// </summary>
    internal static string aya() {
        return GetResourceManager().GetString(nameof(aya), resourceCulture);
    }

    internal static string ayb() {
        return GetResourceManager().GetString(nameof(ayb), resourceCulture);
    }

    internal static string ayc() {
        return GetResourceManager().GetString(nameof(ayc), resourceCulture);
    }

    internal static string ayd() {
        return GetResourceManager().GetString(nameof(ayd), resourceCulture);
    }

    internal static string aye() {
        return GetResourceManager().GetString(nameof(aye), resourceCulture);
    }

    internal static string ayf() {
        return GetResourceManager().GetString(nameof(ayf), resourceCulture);
    }

    internal static string ayg() {
        return GetResourceManager().GetString(nameof(ayg), resourceCulture);
    }

    internal static string ayh() {
        return GetResourceManager().GetString(nameof(ayh), resourceCulture);
    }

    internal static string ayi() {
        return GetResourceManager().GetString(nameof(ayi), resourceCulture);
    }

    internal static string ayj() {
        return GetResourceManager().GetString(nameof(ayj), resourceCulture);
    }

    internal static string ayk() {
        return GetResourceManager().GetString(nameof(ayk), resourceCulture);
    }

    internal static string ayl() {
        return GetResourceManager().GetString(nameof(ayl), resourceCulture);
    }

    internal static string aym() {
        return GetResourceManager().GetString(nameof(aym), resourceCulture);
    }

    internal static string ayn() {
        return GetResourceManager().GetString(nameof(ayn), resourceCulture);
    }

    internal static string ayo() {
        return GetResourceManager().GetString(nameof(ayo), resourceCulture);
    }

    internal static string ayp() {
        return GetResourceManager().GetString(nameof(ayp), resourceCulture);
    }

    internal static string ayq() {
        return GetResourceManager().GetString(nameof(ayq), resourceCulture);
    }

    /// <summary>
    /// BackgroundText and BackgroundToolTip follow the Text and ToolTip pairing also used by
    /// FilledText and FilledToolTip; each is a separate entry.
    /// </summary>
    internal static string BackgroundText() {
        return GetResourceManager().GetString(nameof(BackgroundText), resourceCulture);
    }

    internal static string BackgroundToolTip() {
        return GetResourceManager().GetString(nameof(BackgroundToolTip), resourceCulture);
    }

    /// <summary>
    /// Backward, Forward and Direction are three independent keys; none is derived from another.
    /// </summary>
    internal static string Backward() {
        return GetResourceManager().GetString(nameof(Backward), resourceCulture);
    }

    /// <summary>
    /// bal through bda form a long run built the same way; inserting a new accessor anywhere in the
    /// run needs a resource entry of exactly the new member's name.
    /// </summary>
    internal static string bal() {
        return GetResourceManager().GetString(nameof(bal), resourceCulture);
    }

    internal static string bap() {
        return GetResourceManager().GetString(nameof(bap), resourceCulture);
    }

    internal static string baq() {
        return GetResourceManager().GetString(nameof(baq), resourceCulture);
    }

    internal static string bar() {
        return GetResourceManager().GetString(nameof(bar), resourceCulture);
    }

    internal static string bas() {
        return GetResourceManager().GetString(nameof(bas), resourceCulture);
    }

    internal static string bat() {
        return GetResourceManager().GetString(nameof(bat), resourceCulture);
    }

    internal static string bau() {
        return GetResourceManager().GetString(nameof(bau), resourceCulture);
    }

    internal static string bav() {
        return GetResourceManager().GetString(nameof(bav), resourceCulture);
    }

    internal static string baw() {
        return GetResourceManager().GetString(nameof(baw), resourceCulture);
    }

    internal static string bax() {
        return GetResourceManager().GetString(nameof(bax), resourceCulture);
    }

    internal static string bay() {
        return GetResourceManager().GetString(nameof(bay), resourceCulture);
    }

    internal static string baz() {
        return GetResourceManager().GetString(nameof(baz), resourceCulture);
    }

    internal static string bba() {
        return GetResourceManager().GetString(nameof(bba), resourceCulture);
    }

    internal static string bbb() {
        return GetResourceManager().GetString(nameof(bbb), resourceCulture);
    }

    internal static string bbc() {
        return GetResourceManager().GetString(nameof(bbc), resourceCulture);
    }

    internal static string bbd() {
        return GetResourceManager().GetString(nameof(bbd), resourceCulture);
    }

    internal static string bbe() {
        return GetResourceManager().GetString(nameof(bbe), resourceCulture);
    }

    internal static string bbf() {
        return GetResourceManager().GetString(nameof(bbf), resourceCulture);
    }

    internal static string bbg() {
        return GetResourceManager().GetString(nameof(bbg), resourceCulture);
    }

    internal static string bbh() {
        return GetResourceManager().GetString(nameof(bbh), resourceCulture);
    }

    internal static string bbi() {
        return GetResourceManager().GetString(nameof(bbi), resourceCulture);
    }

    internal static string bbj() {
        return GetResourceManager().GetString(nameof(bbj), resourceCulture);
    }

    internal static string bbk() {
        return GetResourceManager().GetString(nameof(bbk), resourceCulture);
    }

    internal static string bbl() {
        return GetResourceManager().GetString(nameof(bbl), resourceCulture);
    }

    internal static string bbm() {
        return GetResourceManager().GetString(nameof(bbm), resourceCulture);
    }

    internal static string bbn() {
        return GetResourceManager().GetString(nameof(bbn), resourceCulture);
    }

    internal static string bbo() {
        return GetResourceManager().GetString(nameof(bbo), resourceCulture);
    }

    internal static string bbp() {
        return GetResourceManager().GetString(nameof(bbp), resourceCulture);
    }

    internal static string bbq() {
        return GetResourceManager().GetString(nameof(bbq), resourceCulture);
    }

    internal static string bbr() {
        return GetResourceManager().GetString(nameof(bbr), resourceCulture);
    }

    internal static string bbs() {
        return GetResourceManager().GetString(nameof(bbs), resourceCulture);
    }

    internal static string bbt() {
        return GetResourceManager().GetString(nameof(bbt), resourceCulture);
    }

    internal static string bbv() {
        return GetResourceManager().GetString(nameof(bbv), resourceCulture);
    }

    internal static string bbw() {
        return GetResourceManager().GetString(nameof(bbw), resourceCulture);
    }

    internal static string bbx() {
        return GetResourceManager().GetString(nameof(bbx), resourceCulture);
    }

    internal static string bby() {
        return GetResourceManager().GetString(nameof(bby), resourceCulture);
    }

    internal static string bbz() {
        return GetResourceManager().GetString(nameof(bbz), resourceCulture);
    }

    internal static string bca() {
        return GetResourceManager().GetString(nameof(bca), resourceCulture);
    }

    internal static string bcb() {
        return GetResourceManager().GetString(nameof(bcb), resourceCulture);
    }

    internal static string bcc() {
        return GetResourceManager().GetString(nameof(bcc), resourceCulture);
    }

    internal static string bcd() {
        return GetResourceManager().GetString(nameof(bcd), resourceCulture);
    }

    internal static string bce() {
        return GetResourceManager().GetString(nameof(bce), resourceCulture);
    }

    internal static string bcf() {
        return GetResourceManager().GetString(nameof(bcf), resourceCulture);
    }

    internal static string bcg() {
        return GetResourceManager().GetString(nameof(bcg), resourceCulture);
    }

    internal static string bch() {
        return GetResourceManager().GetString(nameof(bch), resourceCulture);
    }

    internal static string bci() {
        return GetResourceManager().GetString(nameof(bci), resourceCulture);
    }

    internal static string bcj() {
        return GetResourceManager().GetString(nameof(bcj), resourceCulture);
    }

    internal static string bck() {
        return GetResourceManager().GetString(nameof(bck), resourceCulture);
    }

    internal static string bcl() {
        return GetResourceManager().GetString(nameof(bcl), resourceCulture);
    }

    internal static string bcm() {
        return GetResourceManager().GetString(nameof(bcm), resourceCulture);
    }

    internal static string bcn() {
        return GetResourceManager().GetString(nameof(bcn), resourceCulture);
    }

    internal static string bco() {
        return GetResourceManager().GetString(nameof(bco), resourceCulture);
    }

    internal static string bcp() {
        return GetResourceManager().GetString(nameof(bcp), resourceCulture);
    }

    internal static string bcq() {
        return GetResourceManager().GetString(nameof(bcq), resourceCulture);
    }

    internal static string bcr() {
        return GetResourceManager().GetString(nameof(bcr), resourceCulture);
    }

    internal static string bcs() {
        return GetResourceManager().GetString(nameof(bcs), resourceCulture);
    }

    internal static string bct() {
        return GetResourceManager().GetString(nameof(bct), resourceCulture);
    }

    internal static string bcu() {
        return GetResourceManager().GetString(nameof(bcu), resourceCulture);
    }

    internal static string bcv() {
        return GetResourceManager().GetString(nameof(bcv), resourceCulture);
    }

    internal static string bcw() {
        return GetResourceManager().GetString(nameof(bcw), resourceCulture);
    }

    internal static string bcx() {
        return GetResourceManager().GetString(nameof(bcx), resourceCulture);
    }

    internal static string bcy() {
        return GetResourceManager().GetString(nameof(bcy), resourceCulture);
    }

    internal static string bcz() {
        return GetResourceManager().GetString(nameof(bcz), resourceCulture);
    }

    internal static string bda() {
        return GetResourceManager().GetString(nameof(bda), resourceCulture);
    }

    /// <summary>
    /// bea through bem read entries by their exact names, each call looking the value up again.
    /// </summary>
    internal static string bea() {
        return GetResourceManager().GetString(nameof(bea), resourceCulture);
    }

    internal static string beb() {
        return GetResourceManager().GetString(nameof(beb), resourceCulture);
    }

    internal static string bec() {
        return GetResourceManager().GetString(nameof(bec), resourceCulture);
    }

    internal static string bed() {
        return GetResourceManager().GetString(nameof(bed), resourceCulture);
    }

    internal static string bee() {
        return GetResourceManager().GetString(nameof(bee), resourceCulture);
    }

    internal static string bef() {
        return GetResourceManager().GetString(nameof(bef), resourceCulture);
    }

    internal static string beg() {
        return GetResourceManager().GetString(nameof(beg), resourceCulture);
    }

    internal static string beh() {
        return GetResourceManager().GetString(nameof(beh), resourceCulture);
    }

    internal static string bei() {
        return GetResourceManager().GetString(nameof(bei), resourceCulture);
    }

    internal static string bej() {
        return GetResourceManager().GetString(nameof(bej), resourceCulture);
    }

    internal static string bek() {
        return GetResourceManager().GetString(nameof(bek), resourceCulture);
    }

    internal static string bel() {
        return GetResourceManager().GetString(nameof(bel), resourceCulture);
    }

    internal static string bem() {
        return GetResourceManager().GetString(nameof(bem), resourceCulture);
    }

    /// <summary>
    /// biv is fetched by its own name; the accessors from bmi to bqz that follow use the same
    /// scheme.
    /// </summary>
    internal static string biv() {
        return GetResourceManager().GetString(nameof(biv), resourceCulture);
    }

    internal static string bmi() {
        return GetResourceManager().GetString(nameof(bmi), resourceCulture);
    }

    internal static string bmj() {
        return GetResourceManager().GetString(nameof(bmj), resourceCulture);
    }

    internal static string bmk() {
        return GetResourceManager().GetString(nameof(bmk), resourceCulture);
    }

    internal static string bmw() {
        return GetResourceManager().GetString(nameof(bmw), resourceCulture);
    }

    internal static string bmx() {
        return GetResourceManager().GetString(nameof(bmx), resourceCulture);
    }

    internal static string bmy() {
        return GetResourceManager().GetString(nameof(bmy), resourceCulture);
    }

    internal static string bmz() {
        return GetResourceManager().GetString(nameof(bmz), resourceCulture);
    }

    internal static string bnc() {
        return GetResourceManager().GetString(nameof(bnc), resourceCulture);
    }

    internal static string bnd() {
        return GetResourceManager().GetString(nameof(bnd), resourceCulture);
    }

    internal static string bne() {
        return GetResourceManager().GetString(nameof(bne), resourceCulture);
    }

    internal static string bnf() {
        return GetResourceManager().GetString(nameof(bnf), resourceCulture);
    }

    internal static string bng() {
        return GetResourceManager().GetString(nameof(bng), resourceCulture);
    }

    internal static string bnr() {
        return GetResourceManager().GetString(nameof(bnr), resourceCulture);
    }

    internal static string bnv() {
        return GetResourceManager().GetString(nameof(bnv), resourceCulture);
    }

    internal static string bnw() {
        return GetResourceManager().GetString(nameof(bnw), resourceCulture);
    }

    internal static string boe() {
        return GetResourceManager().GetString(nameof(boe), resourceCulture);
    }

    internal static string bof() {
        return GetResourceManager().GetString(nameof(bof), resourceCulture);
    }

    internal static string bog() {
        return GetResourceManager().GetString(nameof(bog), resourceCulture);
    }

    internal static string boh() {
        return GetResourceManager().GetString(nameof(boh), resourceCulture);
    }

    internal static string boi() {
        return GetResourceManager().GetString(nameof(boi), resourceCulture);
    }

    internal static string boq() {
        return GetResourceManager().GetString(nameof(boq), resourceCulture);
    }

    internal static string bor() {
        return GetResourceManager().GetString(nameof(bor), resourceCulture);
    }

    internal static string bqe() {
        return GetResourceManager().GetString(nameof(bqe), resourceCulture);
    }

    internal static string bqf() {
        return GetResourceManager().GetString(nameof(bqf), resourceCulture);
    }

    internal static string bqg() {
        return GetResourceManager().GetString(nameof(bqg), resourceCulture);
    }

    internal static string bqh() {
        return GetResourceManager().GetString(nameof(bqh), resourceCulture);
    }

    internal static string bqz() {
        return GetResourceManager().GetString(nameof(bqz), resourceCulture);
    }

    /// <summary>
    /// Brightness, BrightnessPrompt and BrightnessTitle form the same trio shape as Hue, CanvasSize
    /// and ScaleImage, with one key per member.
    /// </summary>
    internal static string Brightness() {
        return GetResourceManager().GetString(nameof(Brightness), resourceCulture);
    }

    internal static string BrightnessPrompt() {
        return GetResourceManager().GetString(nameof(BrightnessPrompt), resourceCulture);
    }

    internal static string BrightnessTitle() {
        return GetResourceManager().GetString(nameof(BrightnessTitle), resourceCulture);
    }

    /// <summary>
    /// brk, brl and brm are looked up under their own names.
    /// </summary>
    internal static string brk() {
        return GetResourceManager().GetString(nameof(brk), resourceCulture);
    }

    internal static string brl() {
        return GetResourceManager().GetString(nameof(brl), resourceCulture);
    }

    internal static string brm() {
        return GetResourceManager().GetString(nameof(brm), resourceCulture);
    }

    /// <summary>
    /// bsp, bsq, bsr and bss each read the entry spelled like the member.
    /// </summary>
    internal static string bsp() {
        return GetResourceManager().GetString(nameof(bsp), resourceCulture);
    }

    internal static string bsq() {
        return GetResourceManager().GetString(nameof(bsq), resourceCulture);
    }

    internal static string bsr() {
        return GetResourceManager().GetString(nameof(bsr), resourceCulture);
    }

    internal static string bss() {
        return GetResourceManager().GetString(nameof(bss), resourceCulture);
    }

    /// <summary>
    /// ButtonOk and OkText are separate keys, so two OK captions can differ if their entries do.
    /// </summary>
    internal static string ButtonOk() {
        return GetResourceManager().GetString(nameof(ButtonOk), resourceCulture);
    }

    /// <summary>
    /// CancelText reads its own entry; nothing here supplies a default when the entry is absent.
    /// </summary>
    internal static string CancelText() {
        return GetResourceManager().GetString(nameof(CancelText), resourceCulture);
    }

    /// <summary>
    /// CanvasSize, CanvasSizePrompt and CanvasSizeTitle share a stem but are fetched independently.
    /// </summary>
    internal static string CanvasSize() {
        return GetResourceManager().GetString(nameof(CanvasSize), resourceCulture);
    }

    internal static string CanvasSizePrompt() {
        return GetResourceManager().GetString(nameof(CanvasSizePrompt), resourceCulture);
    }

    internal static string CanvasSizeTitle() {
        return GetResourceManager().GetString(nameof(CanvasSizeTitle), resourceCulture);
    }

    /// <summary>
    /// CaptionLabel and CaptionTip follow the Label and Tip pairing used by FileOs, FileSubtype,
    /// FileType, FileVersion, ProductVersion, Title and PrimaryName.
    /// </summary>
    internal static string CaptionLabel() {
        return GetResourceManager().GetString(nameof(CaptionLabel), resourceCulture);
    }

    internal static string CaptionTip() {
        return GetResourceManager().GetString(nameof(CaptionTip), resourceCulture);
    }

    /// <summary>
    /// The key CheckWellFormedMessage is read as it stands; whatever text it holds goes back to the
    /// caller unchanged.
    /// </summary>
    internal static string CheckWellFormedMessage() {
        return GetResourceManager().GetString(nameof(CheckWellFormedMessage), resourceCulture);
    }

    /// <summary>
    /// ClipboardEmpty and ClipboardEmptyTitle pair a message with a caption; each comes from its
    /// own entry.
    /// </summary>
    internal static string ClipboardEmpty() {
        return GetResourceManager().GetString(nameof(ClipboardEmpty), resourceCulture);
    }

    internal static string ClipboardEmptyTitle() {
        return GetResourceManager().GetString(nameof(ClipboardEmptyTitle), resourceCulture);
    }

    /// <summary>
    /// CmdBrowse_AddDesc and the other members named with an underscore are read-only properties
    /// rather than methods, so callers read them without parentheses; each read still runs the
    /// getter and performs a new lookup.
    /// </summary>
    internal static string CmdBrowse_AddDesc {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_AddDesc), resourceCulture);
        }
    }

    /// <summary>
    /// As a property, CmdBrowse_AlreadyExists takes its key from nameof just like the methods, so
    /// the underscore is part of the resource name.
    /// </summary>
    internal static string CmdBrowse_AlreadyExists {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_AlreadyExists), resourceCulture);
        }
    }

    internal static string CmdBrowse_Command {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_Command), resourceCulture);
        }
    }

    internal static string CmdBrowse_DeleteDesc {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_DeleteDesc), resourceCulture);
        }
    }

    internal static string CmdBrowse_FindDesc {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_FindDesc), resourceCulture);
        }
    }

    /// <summary>
    /// CmdBrowse_ID, CmdBrowse_Identifier and CmdBrowse_IdentifierPrompt are three separate keys
    /// despite their shared stem.
    /// </summary>
    internal static string CmdBrowse_ID {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_ID), resourceCulture);
        }
    }

    internal static string CmdBrowse_Identifier {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_Identifier), resourceCulture);
        }
    }

    internal static string CmdBrowse_IdentifierPrompt {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_IdentifierPrompt), resourceCulture);
        }
    }

    /// <summary>
    /// CmdBrowse_InvalidData and CmdBrowse_InvalidId are distinct from InvalidDataMessage further
    /// down.
    /// </summary>
    internal static string CmdBrowse_InvalidData {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_InvalidData), resourceCulture);
        }
    }

    internal static string CmdBrowse_InvalidId {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_InvalidId), resourceCulture);
        }
    }

    internal static string CmdBrowse_Param {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_Param), resourceCulture);
        }
    }

    internal static string CmdBrowse_Valid {
        get {
            return GetResourceManager().GetString(nameof(CmdBrowse_Valid), resourceCulture);
        }
    }

    /// <summary>
    /// CmdControlProp_IdRange belongs to a different prefix group than CmdBrowse, but it is fetched
    /// the same way.
    /// </summary>
    internal static string CmdControlProp_IdRange {
        get {
            return GetResourceManager().GetString(nameof(CmdControlProp_IdRange), resourceCulture);
        }
    }

    /// <summary>
    /// CmdControlProp_WinClass is read through a property getter, so it cannot be passed where a
    /// method group is expected.
    /// </summary>
    internal static string CmdControlProp_WinClass {
        get {
            return GetResourceManager().GetString(nameof(CmdControlProp_WinClass), resourceCulture);
        }
    }

    /// <summary>
    /// CodePageHeader and CodePageHeaderTip pair a column header with its tip; InvalidCodePage is a
    /// separate entry.
    /// </summary>
    internal static string CodePageHeader() {
        return GetResourceManager().GetString(nameof(CodePageHeader), resourceCulture);
    }

    internal static string CodePageHeaderTip() {
        return GetResourceManager().GetString(nameof(CodePageHeaderTip), resourceCulture);
    }

    /// <summary>
    /// The name marks ColorFormat as a format string; its placeholders must agree with the
    /// arguments of any string.Format call that uses it.
    /// </summary>
    internal static string ColorFormat() {
        return GetResourceManager().GetString(nameof(ColorFormat), resourceCulture);
    }

    /// <summary>
    /// CommandHeader is one of several Header keys; each column heading reads its own entry.
    /// </summary>
    internal static string CommandHeader() {
        return GetResourceManager().GetString(nameof(CommandHeader), resourceCulture);
    }

    /// <summary>
    /// CommonValue is fetched by its exact name.
    /// </summary>
    internal static string CommonValue() {
        return GetResourceManager().GetString(nameof(CommonValue), resourceCulture);
    }

    /// <summary>
    /// ConfigLoadError returns the stored text unchanged; any wording or placeholders live in the
    /// resources.
    /// </summary>
    internal static string ConfigLoadError() {
        return GetResourceManager().GetString(nameof(ConfigLoadError), resourceCulture);
    }

    /// <summary>
    /// ControlHeader is independent of CmdControlProp_WinClass and the other CmdControlProp keys.
    /// </summary>
    internal static string ControlHeader() {
        return GetResourceManager().GetString(nameof(ControlHeader), resourceCulture);
    }

    /// <summary>
    /// ConvertImageError, ConvertLabel and ConvertTooltip share the Convert stem but are three
    /// entries.
    /// </summary>
    internal static string ConvertImageError() {
        return GetResourceManager().GetString(nameof(ConvertImageError), resourceCulture);
    }

    internal static string ConvertLabel() {
        return GetResourceManager().GetString(nameof(ConvertLabel), resourceCulture);
    }

    internal static string ConvertTooltip() {
        return GetResourceManager().GetString(nameof(ConvertTooltip), resourceCulture);
    }

    /// <summary>
    /// Copy, CopyLabel, MenuEditCopy, GetCopyText and ViewerCopyLabel are five separate keys for
    /// copying, so changing one caption leaves the others as they are.
    /// </summary>
    internal static string Copy() {
        return GetResourceManager().GetString(nameof(Copy), resourceCulture);
    }

    /// <summary>
    /// CopyFailedTitle belongs with ReplaceFailedTitle, SaveFailedTitle and SaveAsFailedTitle; each
    /// caption has its own entry.
    /// </summary>
    internal static string CopyFailedTitle() {
        return GetResourceManager().GetString(nameof(CopyFailedTitle), resourceCulture);
    }

    internal static string CopyLabel() {
        return GetResourceManager().GetString(nameof(CopyLabel), resourceCulture);
    }

    /// <summary>
    /// CouldNotOpenFile is looked up each time it is called.
    /// </summary>
    internal static string CouldNotOpenFile() {
        return GetResourceManager().GetString(nameof(CouldNotOpenFile), resourceCulture);
    }

    /// <summary>
    /// CreateLabel and CreateResourceMessage share a stem but are fetched independently.
    /// </summary>
    internal static string CreateLabel() {
        return GetResourceManager().GetString(nameof(CreateLabel), resourceCulture);
    }

    internal static string CreateResourceMessage() {
        return GetResourceManager().GetString(nameof(CreateResourceMessage), resourceCulture);
    }

    /// <summary>
    /// CustomSize reads its own entry, apart from the AddSize keys.
    /// </summary>
    internal static string CustomSize() {
        return GetResourceManager().GetString(nameof(CustomSize), resourceCulture);
    }

    /// <summary>
    /// Cut, MenuEditCut and GetCutText are three distinct keys for the same command word.
    /// </summary>
    internal static string Cut() {
        return GetResourceManager().GetString(nameof(Cut), resourceCulture);
    }

    /// <summary>
    /// DataTooShort returns the stored text as it is.
    /// </summary>
    internal static string DataTooShort() {
        return GetResourceManager().GetString(nameof(DataTooShort), resourceCulture);
    }

    /// <summary>
    /// Delete, DeleteLabel, DeleteTitle, MenuEditDelete and Main_Delete are independent keys;
    /// DeleteAcceleratorTip joins the AcceleratorTip trio.
    /// </summary>
    internal static string Delete() {
        return GetResourceManager().GetString(nameof(Delete), resourceCulture);
    }

    internal static string DeleteAcceleratorTip() {
        return GetResourceManager().GetString(nameof(DeleteAcceleratorTip), resourceCulture);
    }

    /// <summary>
    /// DeleteAllLabel and DeleteAllPrompt pair a caption with its question.
    /// </summary>
    internal static string DeleteAllLabel() {
        return GetResourceManager().GetString(nameof(DeleteAllLabel), resourceCulture);
    }

    internal static string DeleteAllPrompt() {
        return GetResourceManager().GetString(nameof(DeleteAllPrompt), resourceCulture);
    }

    internal static string DeleteLabel() {
        return GetResourceManager().GetString(nameof(DeleteLabel), resourceCulture);
    }

    internal static string DeleteTitle() {
        return GetResourceManager().GetString(nameof(DeleteTitle), resourceCulture);
    }

    /// <summary>
    /// Direction is separate from the Backward and Forward keys.
    /// </summary>
    internal static string Direction() {
        return GetResourceManager().GetString(nameof(Direction), resourceCulture);
    }

    /// <summary>
    /// DiscardChangesTitle is a caption key apart from AskDiscardReadOnly.
    /// </summary>
    internal static string DiscardChangesTitle() {
        return GetResourceManager().GetString(nameof(DiscardChangesTitle), resourceCulture);
    }

    /// <summary>
    /// DragExportFailedMessage is fetched by its exact name; the key is kept apart from the Export
    /// keys.
    /// </summary>
    internal static string DragExportFailedMessage() {
        return GetResourceManager().GetString(nameof(DragExportFailedMessage), resourceCulture);
    }

    /// <summary>
    /// EditExternally and EditExternallyTooltip pair a caption with its tooltip.
    /// </summary>
    internal static string EditExternally() {
        return GetResourceManager().GetString(nameof(EditExternally), resourceCulture);
    }

    internal static string EditExternallyTooltip() {
        return GetResourceManager().GetString(nameof(EditExternallyTooltip), resourceCulture);
    }

    /// <summary>
    /// EditImage and EditImageTooltip follow the same caption and tooltip pairing.
    /// </summary>
    internal static string EditImage() {
        return GetResourceManager().GetString(nameof(EditImage), resourceCulture);
    }

    internal static string EditImageTooltip() {
        return GetResourceManager().GetString(nameof(EditImageTooltip), resourceCulture);
    }

    /// <summary>
    /// EditMenu and MenuEdit are different keys because the word order differs; neither falls back
    /// to the other.
    /// </summary>
    internal static string EditMenu() {
        return GetResourceManager().GetString(nameof(EditMenu), resourceCulture);
    }

    /// <summary>
    /// EditorXmlAddAttribute begins the EditorXml family; every member of that family reads an
    /// entry carrying the full prefixed name.
    /// </summary>
    internal static string EditorXmlAddAttribute() {
        return GetResourceManager().GetString(nameof(EditorXmlAddAttribute), resourceCulture);
    }

    internal static string EditorXmlAddAttributeToolTip() {
        return GetResourceManager().GetString(nameof(EditorXmlAddAttributeToolTip), resourceCulture);
    }

    internal static string EditorXmlAddElement() {
        return GetResourceManager().GetString(nameof(EditorXmlAddElement), resourceCulture);
    }

    internal static string EditorXmlAddElementToolTip() {
        return GetResourceManager().GetString(nameof(EditorXmlAddElementToolTip), resourceCulture);
    }

    /// <summary>
    /// EditorXmlAttributeName and EditorXmlAttributeNameLabel are two keys, so the name text and
    /// its label can differ.
    /// </summary>
    internal static string EditorXmlAttributeName() {
        return GetResourceManager().GetString(nameof(EditorXmlAttributeName), resourceCulture);
    }

    internal static string EditorXmlAttributeNameLabel() {
        return GetResourceManager().GetString(nameof(EditorXmlAttributeNameLabel), resourceCulture);
    }

    internal static string EditorXmlAttributeNew() {
        return GetResourceManager().GetString(nameof(EditorXmlAttributeNew), resourceCulture);
    }

    /// <summary>
    /// EditorXmlContent is independent of EditorXmlRaw and the other EditorXml keys.
    /// </summary>
    internal static string EditorXmlContent() {
        return GetResourceManager().GetString(nameof(EditorXmlContent), resourceCulture);
    }

    internal static string EditorXmlElementNameLabel() {
        return GetResourceManager().GetString(nameof(EditorXmlElementNameLabel), resourceCulture);
    }

    /// <summary>
    /// EditorXmlFindReplace and its ToolTip are separate from the general Find keys.
    /// </summary>
    internal static string EditorXmlFindReplace() {
        return GetResourceManager().GetString(nameof(EditorXmlFindReplace), resourceCulture);
    }

    internal static string EditorXmlFindReplaceToolTip() {
        return GetResourceManager().GetString(nameof(EditorXmlFindReplaceToolTip), resourceCulture);
    }

    /// <summary>
    /// EditorXmlInvalidName returns the stored message unchanged.
    /// </summary>
    internal static string EditorXmlInvalidName() {
        return GetResourceManager().GetString(nameof(EditorXmlInvalidName), resourceCulture);
    }

    internal static string EditorXmlRaw() {
        return GetResourceManager().GetString(nameof(EditorXmlRaw), resourceCulture);
    }

    /// <summary>
    /// EditorXmlRemove and EditorXmlRemoveToolTip are separate from Remove, RemoveButton and
    /// RemoveImage.
    /// </summary>
    internal static string EditorXmlRemove() {
        return GetResourceManager().GetString(nameof(EditorXmlRemove), resourceCulture);
    }

    internal static string EditorXmlRemoveToolTip() {
        return GetResourceManager().GetString(nameof(EditorXmlRemoveToolTip), resourceCulture);
    }

    /// <summary>
    /// The accessors sort character by character, so ElementHint10, ElementHint11 and ElementHint12
    /// sit between ElementHint1 and ElementHint2; a new ElementHint13 would belong after
    /// ElementHint12, not after ElementHint9.
    /// </summary>
    internal static string ElementHint1() {
        return GetResourceManager().GetString(nameof(ElementHint1), resourceCulture);
    }

    internal static string ElementHint10() {
        return GetResourceManager().GetString(nameof(ElementHint10), resourceCulture);
    }

    internal static string ElementHint11() {
        return GetResourceManager().GetString(nameof(ElementHint11), resourceCulture);
    }

    internal static string ElementHint12() {
        return GetResourceManager().GetString(nameof(ElementHint12), resourceCulture);
    }

    internal static string ElementHint2() {
        return GetResourceManager().GetString(nameof(ElementHint2), resourceCulture);
    }

    internal static string ElementHint3() {
        return GetResourceManager().GetString(nameof(ElementHint3), resourceCulture);
    }

    internal static string ElementHint4() {
        return GetResourceManager().GetString(nameof(ElementHint4), resourceCulture);
    }

    internal static string ElementHint5() {
        return GetResourceManager().GetString(nameof(ElementHint5), resourceCulture);
    }

    internal static string ElementHint6() {
        return GetResourceManager().GetString(nameof(ElementHint6), resourceCulture);
    }

    internal static string ElementHint7() {
        return GetResourceManager().GetString(nameof(ElementHint7), resourceCulture);
    }

    internal static string ElementHint8() {
        return GetResourceManager().GetString(nameof(ElementHint8), resourceCulture);
    }

    internal static string ElementHint9() {
        return GetResourceManager().GetString(nameof(ElementHint9), resourceCulture);
    }

    /// <summary>
    /// EllipseTool is one of a set of Tool keys with EraserTool, EyedropperTool, FillTool,
    /// HotspotTool, LineTool, PencilTool, RectangleTool and SelectionTool; each reads its own
    /// entry.
    /// </summary>
    internal static string EllipseTool() {
        return GetResourceManager().GetString(nameof(EllipseTool), resourceCulture);
    }

    /// <summary>
    /// EntriesGroup, EntriesLabel and EntriesTip share the Entries stem; StatusDocumentEntries and
    /// the other Status keys are separate.
    /// </summary>
    internal static string EntriesGroup() {
        return GetResourceManager().GetString(nameof(EntriesGroup), resourceCulture);
    }

    internal static string EntriesLabel() {
        return GetResourceManager().GetString(nameof(EntriesLabel), resourceCulture);
    }

    internal static string EntriesTip() {
        return GetResourceManager().GetString(nameof(EntriesTip), resourceCulture);
    }

    internal static string EraserTool() {
        return GetResourceManager().GetString(nameof(EraserTool), resourceCulture);
    }

    /// <summary>
    /// ExportLabel and ExportTooltip are distinct from MenuResourceExport and MenuFileExportAll.
    /// </summary>
    internal static string ExportLabel() {
        return GetResourceManager().GetString(nameof(ExportLabel), resourceCulture);
    }

    internal static string ExportTooltip() {
        return GetResourceManager().GetString(nameof(ExportTooltip), resourceCulture);
    }

    internal static string EyedropperTool() {
        return GetResourceManager().GetString(nameof(EyedropperTool), resourceCulture);
    }

    /// <summary>
    /// FileOsLabel opens the File Label and Tip pairs for FileOs, FileSubtype, FileType and
    /// FileVersion; each member has its own entry.
    /// </summary>
    internal static string FileOsLabel() {
        return GetResourceManager().GetString(nameof(FileOsLabel), resourceCulture);
    }

    internal static string FileOsTip() {
        return GetResourceManager().GetString(nameof(FileOsTip), resourceCulture);
    }

    internal static string FileSubtypeLabel() {
        return GetResourceManager().GetString(nameof(FileSubtypeLabel), resourceCulture);
    }

    internal static string FileSubtypeTip() {
        return GetResourceManager().GetString(nameof(FileSubtypeTip), resourceCulture);
    }

    internal static string FileTypeLabel() {
        return GetResourceManager().GetString(nameof(FileTypeLabel), resourceCulture);
    }

    internal static string FileTypeTip() {
        return GetResourceManager().GetString(nameof(FileTypeTip), resourceCulture);
    }

    internal static string FileVersionLabel() {
        return GetResourceManager().GetString(nameof(FileVersionLabel), resourceCulture);
    }

    internal static string FileVersionTip() {
        return GetResourceManager().GetString(nameof(FileVersionTip), resourceCulture);
    }

    /// <summary>
    /// FilledText and FilledToolTip pair the same way as BackgroundText and BackgroundToolTip.
    /// </summary>
    internal static string FilledText() {
        return GetResourceManager().GetString(nameof(FilledText), resourceCulture);
    }

    internal static string FilledToolTip() {
        return GetResourceManager().GetString(nameof(FilledToolTip), resourceCulture);
    }

    /// <summary>
    /// FillTool belongs to the Tool set and has no tooltip key of its own.
    /// </summary>
    internal static string FillTool() {
        return GetResourceManager().GetString(nameof(FillTool), resourceCulture);
    }

    /// <summary>
    /// The Find family is large, with Find, FindButton, FindButtonText, FindButtonTip,
    /// FindButtonToolTip, FindNext, FindText, FindTitle, FindToolTip, FindWhat and others; each
    /// name is a separate entry, so similar captions must be changed one by one.
    /// </summary>
    internal static string Find() {
        return GetResourceManager().GetString(nameof(Find), resourceCulture);
    }

    internal static string FindAcceleratorTip() {
        return GetResourceManager().GetString(nameof(FindAcceleratorTip), resourceCulture);
    }

    internal static string FindButton() {
        return GetResourceManager().GetString(nameof(FindButton), resourceCulture);
    }

    internal static string FindButtonText() {
        return GetResourceManager().GetString(nameof(FindButtonText), resourceCulture);
    }

    /// <summary>
    /// FindButtonTip and FindButtonToolTip are two different keys even though their names differ
    /// only in the suffix.
    /// </summary>
    internal static string FindButtonTip() {
        return GetResourceManager().GetString(nameof(FindButtonTip), resourceCulture);
    }

    internal static string FindButtonToolTip() {
        return GetResourceManager().GetString(nameof(FindButtonToolTip), resourceCulture);
    }

    internal static string FindNext() {
        return GetResourceManager().GetString(nameof(FindNext), resourceCulture);
    }

    /// <summary>
    /// FindNotFound and SearchNotFound are separate messages fetched by separate calls.
    /// </summary>
    internal static string FindNotFound() {
        return GetResourceManager().GetString(nameof(FindNotFound), resourceCulture);
    }

    internal static string FindText() {
        return GetResourceManager().GetString(nameof(FindText), resourceCulture);
    }

    internal static string FindTextToolTip() {
        return GetResourceManager().GetString(nameof(FindTextToolTip), resourceCulture);
    }

    internal static string FindTitle() {
        return GetResourceManager().GetString(nameof(FindTitle), resourceCulture);
    }

    internal static string FindToolTip() {
        return GetResourceManager().GetString(nameof(FindToolTip), resourceCulture);
    }

    internal static string FindWhat() {
        return GetResourceManager().GetString(nameof(FindWhat), resourceCulture);
    }

    /// <summary>
    /// FixedInfoGroup is one of several Group keys, next to EntriesGroup, NamedItemsGroup,
    /// PrimaryGroup, SettingsGroup, StringsGroup and TranslationsGroup.
    /// </summary>
    internal static string FixedInfoGroup() {
        return GetResourceManager().GetString(nameof(FixedInfoGroup), resourceCulture);
    }

    /// <summary>
    /// FlagDebug begins the Flag pairs with FlagInfoInferred, FlagPatched, FlagPrerelease,
    /// FlagPrivateBuild and FlagSpecialBuild, each followed by a Tip key.
    /// </summary>
    internal static string FlagDebug() {
        return GetResourceManager().GetString(nameof(FlagDebug), resourceCulture);
    }

    internal static string FlagDebugTip() {
        return GetResourceManager().GetString(nameof(FlagDebugTip), resourceCulture);
    }

    internal static string FlagInfoInferred() {
        return GetResourceManager().GetString(nameof(FlagInfoInferred), resourceCulture);
    }

    internal static string FlagInfoInferredTip() {
        return GetResourceManager().GetString(nameof(FlagInfoInferredTip), resourceCulture);
    }

    internal static string FlagPatched() {
        return GetResourceManager().GetString(nameof(FlagPatched), resourceCulture);
    }

    internal static string FlagPatchedTip() {
        return GetResourceManager().GetString(nameof(FlagPatchedTip), resourceCulture);
    }

    internal static string FlagPrerelease() {
        return GetResourceManager().GetString(nameof(FlagPrerelease), resourceCulture);
    }

    internal static string FlagPrereleaseTip() {
        return GetResourceManager().GetString(nameof(FlagPrereleaseTip), resourceCulture);
    }

    internal static string FlagPrivateBuild() {
        return GetResourceManager().GetString(nameof(FlagPrivateBuild), resourceCulture);
    }

    internal static string FlagPrivateBuildTip() {
        return GetResourceManager().GetString(nameof(FlagPrivateBuildTip), resourceCulture);
    }

    /// <summary>
    /// FlagsLabel, FlagsMaskLabel, FlagsMaskTip and FlagsTip are four entries; the plural Flags
    /// prefix keeps them apart from the single Flag keys.
    /// </summary>
    internal static string FlagsLabel() {
        return GetResourceManager().GetString(nameof(FlagsLabel), resourceCulture);
    }

    internal static string FlagsMaskLabel() {
        return GetResourceManager().GetString(nameof(FlagsMaskLabel), resourceCulture);
    }

    internal static string FlagsMaskTip() {
        return GetResourceManager().GetString(nameof(FlagsMaskTip), resourceCulture);
    }

    internal static string FlagSpecialBuild() {
        return GetResourceManager().GetString(nameof(FlagSpecialBuild), resourceCulture);
    }

    internal static string FlagSpecialBuildTip() {
        return GetResourceManager().GetString(nameof(FlagSpecialBuildTip), resourceCulture);
    }

    internal static string FlagsTip() {
        return GetResourceManager().GetString(nameof(FlagsTip), resourceCulture);
    }

    /// <summary>
    /// FlipHorizontal and FlipVertical sit with Rotate180, RotateClockwise and
    /// RotateCounterClockwise; all are independent entries.
    /// </summary>
    internal static string FlipHorizontal() {
        return GetResourceManager().GetString(nameof(FlipHorizontal), resourceCulture);
    }

    internal static string FlipVertical() {
        return GetResourceManager().GetString(nameof(FlipVertical), resourceCulture);
    }

    /// <summary>
    /// Forward is fetched apart from MenuViewForward and its Tip.
    /// </summary>
    internal static string Forward() {
        return GetResourceManager().GetString(nameof(Forward), resourceCulture);
    }

    /// <summary>
    /// Despite the Get prefix, GetCopyText is fetched like every other key here: the key is the
    /// full member name, prefix included.
    /// </summary>
    internal static string GetCopyText() {
        return GetResourceManager().GetString(nameof(GetCopyText), resourceCulture);
    }

    internal static string GetCutText() {
        return GetResourceManager().GetString(nameof(GetCutText), resourceCulture);
    }

    /// <summary>
    /// GetErrorTitle reads the entry named GetErrorTitle, not ErrorTitle.
    /// </summary>
    internal static string GetErrorTitle() {
        return GetResourceManager().GetString(nameof(GetErrorTitle), resourceCulture);
    }

    internal static string GetPasteText() {
        return GetResourceManager().GetString(nameof(GetPasteText), resourceCulture);
    }

    /// <summary>
    /// GetProductName returns the stored text; nothing here reads the name from the assembly.
    /// </summary>
    internal static string GetProductName() {
        return GetResourceManager().GetString(nameof(GetProductName), resourceCulture);
    }

    internal static string GetRedoText() {
        return GetResourceManager().GetString(nameof(GetRedoText), resourceCulture);
    }

    internal static string GetSelectAllText() {
        return GetResourceManager().GetString(nameof(GetSelectAllText), resourceCulture);
    }

    /// <summary>
    /// GetSystemLanguageText comes from the resources like the rest; it does not query the system
    /// language itself.
    /// </summary>
    internal static string GetSystemLanguageText() {
        return GetResourceManager().GetString(nameof(GetSystemLanguageText), resourceCulture);
    }

    internal static string GetUndoText() {
        return GetResourceManager().GetString(nameof(GetUndoText), resourceCulture);
    }

    /// <summary>
    /// GetUnknownNewlineText returns the stored text unchanged.
    /// </summary>
    internal static string GetUnknownNewlineText() {
        return GetResourceManager().GetString(nameof(GetUnknownNewlineText), resourceCulture);
    }

    /// <summary>
    /// GetWordWrapText and GetWordWrapToolTip pair a caption with its tooltip.
    /// </summary>
    internal static string GetWordWrapText() {
        return GetResourceManager().GetString(nameof(GetWordWrapText), resourceCulture);
    }

    internal static string GetWordWrapToolTip() {
        return GetResourceManager().GetString(nameof(GetWordWrapToolTip), resourceCulture);
    }

    /// <summary>
    /// Grayscale is read by its exact name.
    /// </summary>
    internal static string Grayscale() {
        return GetResourceManager().GetString(nameof(Grayscale), resourceCulture);
    }

    /// <summary>
    /// As a format string, GroupInfoFormat must carry placeholders that match whatever
    /// string.Format call receives it.
    /// </summary>
    internal static string GroupInfoFormat() {
        return GetResourceManager().GetString(nameof(GroupInfoFormat), resourceCulture);
    }

    /// <summary>
    /// HelpText and HelpTitle are separate from MenuHelpContents.
    /// </summary>
    internal static string HelpText() {
        return GetResourceManager().GetString(nameof(HelpText), resourceCulture);
    }

    internal static string HelpTitle() {
        return GetResourceManager().GetString(nameof(HelpTitle), resourceCulture);
    }

    /// <summary>
    /// Hex and HexBytes are distinct from mnuHex and sfbHexBytes, which use their own prefixes.
    /// </summary>
    internal static string Hex() {
        return GetResourceManager().GetString(nameof(Hex), resourceCulture);
    }

    internal static string HexBytes() {
        return GetResourceManager().GetString(nameof(HexBytes), resourceCulture);
    }

    /// <summary>
    /// Hotspot, HotspotFormat, HotspotSeparator and HotspotTool share a stem; HotspotFormat is
    /// named as a format string and needs matching arguments.
    /// </summary>
    internal static string Hotspot() {
        return GetResourceManager().GetString(nameof(Hotspot), resourceCulture);
    }

    internal static string HotspotFormat() {
        return GetResourceManager().GetString(nameof(HotspotFormat), resourceCulture);
    }

    internal static string HotspotSeparator() {
        return GetResourceManager().GetString(nameof(HotspotSeparator), resourceCulture);
    }

    internal static string HotspotTool() {
        return GetResourceManager().GetString(nameof(HotspotTool), resourceCulture);
    }

    /// <summary>
    /// Hue, HuePrompt and HueTitle form the same trio shape as the Brightness keys.
    /// </summary>
    internal static string Hue() {
        return GetResourceManager().GetString(nameof(Hue), resourceCulture);
    }

    internal static string HuePrompt() {
        return GetResourceManager().GetString(nameof(HuePrompt), resourceCulture);
    }

    internal static string HueTitle() {
        return GetResourceManager().GetString(nameof(HueTitle), resourceCulture);
    }

    /// <summary>
    /// IdColumnHeader belongs with NameColumnHeader, TextColumnHeader and ValueColumnHeader.
    /// </summary>
    internal static string IdColumnHeader() {
        return GetResourceManager().GetString(nameof(IdColumnHeader), resourceCulture);
    }

    /// <summary>
    /// ImageErrorImageTooLarge and the five ImageError keys after it, besides ImageErrorUnknown,
    /// end in the names of ImageErrorCode members; ImageFormatException itself builds its message
    /// from errorCode.ToString(), not from these keys.
    /// </summary>
    internal static string ImageErrorImageTooLarge() {
        return GetResourceManager().GetString(nameof(ImageErrorImageTooLarge), resourceCulture);
    }

    internal static string ImageErrorInvalidHeader() {
        return GetResourceManager().GetString(nameof(ImageErrorInvalidHeader), resourceCulture);
    }

    internal static string ImageErrorInvalidResourceTable() {
        return GetResourceManager().GetString(nameof(ImageErrorInvalidResourceTable), resourceCulture);
    }

    internal static string ImageErrorInvalidSegmentTable() {
        return GetResourceManager().GetString(nameof(ImageErrorInvalidSegmentTable), resourceCulture);
    }

    internal static string ImageErrorTruncatedImage() {
        return GetResourceManager().GetString(nameof(ImageErrorTruncatedImage), resourceCulture);
    }

    /// <summary>
    /// ImageErrorUnknown has no ImageErrorCode member of the same name, unlike the other ImageError
    /// keys.
    /// </summary>
    internal static string ImageErrorUnknown() {
        return GetResourceManager().GetString(nameof(ImageErrorUnknown), resourceCulture);
    }

    internal static string ImageErrorUnsupportedFormat() {
        return GetResourceManager().GetString(nameof(ImageErrorUnsupportedFormat), resourceCulture);
    }

    internal static string ImageErrorUnsupportedMemoryFlags() {
        return GetResourceManager().GetString(nameof(ImageErrorUnsupportedMemoryFlags), resourceCulture);
    }

    /// <summary>
    /// ImageInfoFormat is named as a format string, so its placeholders must fit the arguments
    /// passed with it.
    /// </summary>
    internal static string ImageInfoFormat() {
        return GetResourceManager().GetString(nameof(ImageInfoFormat), resourceCulture);
    }

    /// <summary>
    /// ImageMenu is separate from the Menu family of keys.
    /// </summary>
    internal static string ImageMenu() {
        return GetResourceManager().GetString(nameof(ImageMenu), resourceCulture);
    }

    /// <summary>
    /// ImageOperationFailed returns the stored message as it is.
    /// </summary>
    internal static string ImageOperationFailed() {
        return GetResourceManager().GetString(nameof(ImageOperationFailed), resourceCulture);
    }

    /// <summary>
    /// ImageStripEmpty is fetched by its exact name.
    /// </summary>
    internal static string ImageStripEmpty() {
        return GetResourceManager().GetString(nameof(ImageStripEmpty), resourceCulture);
    }

    /// <summary>
    /// ImportImage and ImportImageTooltip pair a caption with its tooltip.
    /// </summary>
    internal static string ImportImage() {
        return GetResourceManager().GetString(nameof(ImportImage), resourceCulture);
    }

    internal static string ImportImageTooltip() {
        return GetResourceManager().GetString(nameof(ImportImageTooltip), resourceCulture);
    }

    /// <summary>
    /// InvalidCodePage is independent of the CodePageHeader keys.
    /// </summary>
    internal static string InvalidCodePage() {
        return GetResourceManager().GetString(nameof(InvalidCodePage), resourceCulture);
    }

    /// <summary>
    /// InvalidCommand and InvalidCommandFormat are two keys; the second is named as a format
    /// string.
    /// </summary>
    internal static string InvalidCommand() {
        return GetResourceManager().GetString(nameof(InvalidCommand), resourceCulture);
    }

    internal static string InvalidCommandFormat() {
        return GetResourceManager().GetString(nameof(InvalidCommandFormat), resourceCulture);
    }

    /// <summary>
    /// InvalidDataMessage is separate from CmdBrowse_InvalidData.
    /// </summary>
    internal static string InvalidDataMessage() {
        return GetResourceManager().GetString(nameof(InvalidDataMessage), resourceCulture);
    }

    /// <summary>
    /// InvalidEntryCount is read by its exact name.
    /// </summary>
    internal static string InvalidEntryCount() {
        return GetResourceManager().GetString(nameof(InvalidEntryCount), resourceCulture);
    }

    /// <summary>
    /// InvalidImageData is a separate key from the ImageError family.
    /// </summary>
    internal static string InvalidImageData() {
        return GetResourceManager().GetString(nameof(InvalidImageData), resourceCulture);
    }

    /// <summary>
    /// InvalidNumber and InvalidNumberFormat pair a plain message with one named as a format
    /// string.
    /// </summary>
    internal static string InvalidNumber() {
        return GetResourceManager().GetString(nameof(InvalidNumber), resourceCulture);
    }

    internal static string InvalidNumberFormat() {
        return GetResourceManager().GetString(nameof(InvalidNumberFormat), resourceCulture);
    }

    /// <summary>
    /// InvalidResourceFile returns the stored message unchanged.
    /// </summary>
    internal static string InvalidResourceFile() {
        return GetResourceManager().GetString(nameof(InvalidResourceFile), resourceCulture);
    }

    /// <summary>
    /// InvalidSignature is fetched by its own name.
    /// </summary>
    internal static string InvalidSignature() {
        return GetResourceManager().GetString(nameof(InvalidSignature), resourceCulture);
    }

    /// <summary>
    /// InvalidVersion and InvalidVersionFormat follow the same plain and format pairing as
    /// InvalidNumber.
    /// </summary>
    internal static string InvalidVersion() {
        return GetResourceManager().GetString(nameof(InvalidVersion), resourceCulture);
    }

    internal static string InvalidVersionFormat() {
        return GetResourceManager().GetString(nameof(InvalidVersionFormat), resourceCulture);
    }

    /// <summary>
    /// InvalidXmlFormat is named like a format string; callers must match its placeholders if they
    /// format it.
    /// </summary>
    internal static string InvalidXmlFormat() {
        return GetResourceManager().GetString(nameof(InvalidXmlFormat), resourceCulture);
    }

    /// <summary>
    /// jkw is looked up under its own spelling.
    /// </summary>
    internal static string jkw() {
        return GetResourceManager().GetString(nameof(jkw), resourceCulture);
    }

    /// <summary>
    /// KeyHeader and KeyHeaderTip pair a column header with its tip.
    /// </summary>
    internal static string KeyHeader() {
        return GetResourceManager().GetString(nameof(KeyHeader), resourceCulture);
    }

    internal static string KeyHeaderTip() {
        return GetResourceManager().GetString(nameof(KeyHeaderTip), resourceCulture);
    }

    /// <summary>
    /// LanguageHeader and LanguageHeaderTip are separate from LanguageLabel and LanguageTip, so a
    /// column and a field can be worded differently.
    /// </summary>
    internal static string LanguageHeader() {
        return GetResourceManager().GetString(nameof(LanguageHeader), resourceCulture);
    }

    internal static string LanguageHeaderTip() {
        return GetResourceManager().GetString(nameof(LanguageHeaderTip), resourceCulture);
    }

    internal static string LanguageLabel() {
        return GetResourceManager().GetString(nameof(LanguageLabel), resourceCulture);
    }

    internal static string LanguageTip() {
        return GetResourceManager().GetString(nameof(LanguageTip), resourceCulture);
    }

    /// <summary>
    /// LevelColumn and MessageColumn use a Column suffix rather than ColumnHeader; the exact name
    /// is what the lookup needs.
    /// </summary>
    internal static string LevelColumn() {
        return GetResourceManager().GetString(nameof(LevelColumn), resourceCulture);
    }

    /// <summary>
    /// LineTool is one of the Tool keys.
    /// </summary>
    internal static string LineTool() {
        return GetResourceManager().GetString(nameof(LineTool), resourceCulture);
    }

    /// <summary>
    /// LockedSaveWarning returns the stored warning text unchanged.
    /// </summary>
    internal static string LockedSaveWarning() {
        return GetResourceManager().GetString(nameof(LockedSaveWarning), resourceCulture);
    }

    /// <summary>
    /// Main_Add, Main_Delete and Main_Find are properties; their keys keep the Main_ prefix and
    /// underscore, and each read runs a new lookup.
    /// </summary>
    internal static string Main_Add {
        get {
            return GetResourceManager().GetString(nameof(Main_Add), resourceCulture);
        }
    }

    internal static string Main_Delete {
        get {
            return GetResourceManager().GetString(nameof(Main_Delete), resourceCulture);
        }
    }

    internal static string Main_Find {
        get {
            return GetResourceManager().GetString(nameof(Main_Find), resourceCulture);
        }
    }

    /// <summary>
    /// MainWindowTitle and MainWindowTitleWithFile are two entries; the second is chosen by the
    /// caller, not here.
    /// </summary>
    internal static string MainWindowTitle() {
        return GetResourceManager().GetString(nameof(MainWindowTitle), resourceCulture);
    }

    internal static string MainWindowTitleWithFile() {
        return GetResourceManager().GetString(nameof(MainWindowTitleWithFile), resourceCulture);
    }

    /// <summary>
    /// ManifestInvalidValue opens the Manifest message keys with ManifestRootError,
    /// ManifestUnknownAttribute and ManifestUnknownElement.
    /// </summary>
    internal static string ManifestInvalidValue() {
        return GetResourceManager().GetString(nameof(ManifestInvalidValue), resourceCulture);
    }

    internal static string ManifestRootError() {
        return GetResourceManager().GetString(nameof(ManifestRootError), resourceCulture);
    }

    internal static string ManifestUnknownAttribute() {
        return GetResourceManager().GetString(nameof(ManifestUnknownAttribute), resourceCulture);
    }

    internal static string ManifestUnknownElement() {
        return GetResourceManager().GetString(nameof(ManifestUnknownElement), resourceCulture);
    }

    /// <summary>
    /// MatchCase is separate from sfbCaseInsensitive and UseRegularExpressions.
    /// </summary>
    internal static string MatchCase() {
        return GetResourceManager().GetString(nameof(MatchCase), resourceCulture);
    }

    /// <summary>
    /// MenuEdit opens the MenuEdit family of captions for Copy, Cut, Delete, Find, GoTo, Paste,
    /// Redo, SelectAll and Undo.
    /// </summary>
    internal static string MenuEdit() {
        return GetResourceManager().GetString(nameof(MenuEdit), resourceCulture);
    }

    internal static string MenuEditCopy() {
        return GetResourceManager().GetString(nameof(MenuEditCopy), resourceCulture);
    }

    internal static string MenuEditCut() {
        return GetResourceManager().GetString(nameof(MenuEditCut), resourceCulture);
    }

    internal static string MenuEditDelete() {
        return GetResourceManager().GetString(nameof(MenuEditDelete), resourceCulture);
    }

    internal static string MenuEditDeleteTip() {
        return GetResourceManager().GetString(nameof(MenuEditDeleteTip), resourceCulture);
    }

    /// <summary>
    /// MenuEditDeleteType is distinct from MenuEditDelete and MenuEditDeleteTip.
    /// </summary>
    internal static string MenuEditDeleteType() {
        return GetResourceManager().GetString(nameof(MenuEditDeleteType), resourceCulture);
    }

    internal static string MenuEditFind() {
        return GetResourceManager().GetString(nameof(MenuEditFind), resourceCulture);
    }

    internal static string MenuEditFindNext() {
        return GetResourceManager().GetString(nameof(MenuEditFindNext), resourceCulture);
    }

    /// <summary>
    /// Returns the text under the key MenuEditGoTo. InputPrompt.ShowNumberPrompt uses it as the
    /// title of its hex offset dialog, next to the axy prompt and the axd error text.
    /// </summary>
    internal static string MenuEditGoTo() {
        return GetResourceManager().GetString(nameof(MenuEditGoTo), resourceCulture);
    }

    internal static string MenuEditPaste() {
        return GetResourceManager().GetString(nameof(MenuEditPaste), resourceCulture);
    }

    /// <summary>
    /// MenuEditRedo and MenuEditUndo are separate from GetRedoText and GetUndoText.
    /// </summary>
    internal static string MenuEditRedo() {
        return GetResourceManager().GetString(nameof(MenuEditRedo), resourceCulture);
    }

    internal static string MenuEditSelectAll() {
        return GetResourceManager().GetString(nameof(MenuEditSelectAll), resourceCulture);
    }

    internal static string MenuEditUndo() {
        return GetResourceManager().GetString(nameof(MenuEditUndo), resourceCulture);
    }

    /// <summary>
    /// MenuFile opens the MenuFile captions; each item below reads its own entry.
    /// </summary>
    internal static string MenuFile() {
        return GetResourceManager().GetString(nameof(MenuFile), resourceCulture);
    }

    internal static string MenuFileClose() {
        return GetResourceManager().GetString(nameof(MenuFileClose), resourceCulture);
    }

    internal static string MenuFileCloseAll() {
        return GetResourceManager().GetString(nameof(MenuFileCloseAll), resourceCulture);
    }

    internal static string MenuFileExit() {
        return GetResourceManager().GetString(nameof(MenuFileExit), resourceCulture);
    }

    internal static string MenuFileExportAll() {
        return GetResourceManager().GetString(nameof(MenuFileExportAll), resourceCulture);
    }

    internal static string MenuFileNew() {
        return GetResourceManager().GetString(nameof(MenuFileNew), resourceCulture);
    }

    internal static string MenuFileOpen() {
        return GetResourceManager().GetString(nameof(MenuFileOpen), resourceCulture);
    }

    /// <summary>
    /// MenuFileOpenWithLoader and its Tip are separate from OpenDialogTitleLoader.
    /// </summary>
    internal static string MenuFileOpenWithLoader() {
        return GetResourceManager().GetString(nameof(MenuFileOpenWithLoader), resourceCulture);
    }

    internal static string MenuFileOpenWithLoaderTip() {
        return GetResourceManager().GetString(nameof(MenuFileOpenWithLoaderTip), resourceCulture);
    }

    /// <summary>
    /// MenuFileRecentFiles, MenuFileRecentFilesClear and MenuFileRecentFilesNone are three entries
    /// sharing a stem.
    /// </summary>
    internal static string MenuFileRecentFiles() {
        return GetResourceManager().GetString(nameof(MenuFileRecentFiles), resourceCulture);
    }

    internal static string MenuFileRecentFilesClear() {
        return GetResourceManager().GetString(nameof(MenuFileRecentFilesClear), resourceCulture);
    }

    internal static string MenuFileRecentFilesNone() {
        return GetResourceManager().GetString(nameof(MenuFileRecentFilesNone), resourceCulture);
    }

    /// <summary>
    /// MenuFileSave, MenuFileSaveAll and MenuFileSaveAs are distinct from SaveLabel, SaveAllLabel
    /// and SaveAsDialogTitle.
    /// </summary>
    internal static string MenuFileSave() {
        return GetResourceManager().GetString(nameof(MenuFileSave), resourceCulture);
    }

    internal static string MenuFileSaveAll() {
        return GetResourceManager().GetString(nameof(MenuFileSaveAll), resourceCulture);
    }

    internal static string MenuFileSaveAs() {
        return GetResourceManager().GetString(nameof(MenuFileSaveAs), resourceCulture);
    }

    /// <summary>
    /// MenuHelp, MenuHelpAbout and MenuHelpContents are three separate captions.
    /// </summary>
    internal static string MenuHelp() {
        return GetResourceManager().GetString(nameof(MenuHelp), resourceCulture);
    }

    internal static string MenuHelpAbout() {
        return GetResourceManager().GetString(nameof(MenuHelpAbout), resourceCulture);
    }

    internal static string MenuHelpContents() {
        return GetResourceManager().GetString(nameof(MenuHelpContents), resourceCulture);
    }

    /// <summary>
    /// MenuResource opens the resource menu captions from Add to RevertAll; Tip keys follow some of
    /// them.
    /// </summary>
    internal static string MenuResource() {
        return GetResourceManager().GetString(nameof(MenuResource), resourceCulture);
    }

    internal static string MenuResourceAdd() {
        return GetResourceManager().GetString(nameof(MenuResourceAdd), resourceCulture);
    }

    internal static string MenuResourceAddByType() {
        return GetResourceManager().GetString(nameof(MenuResourceAddByType), resourceCulture);
    }

    internal static string MenuResourceAddTip() {
        return GetResourceManager().GetString(nameof(MenuResourceAddTip), resourceCulture);
    }

    internal static string MenuResourceDetails() {
        return GetResourceManager().GetString(nameof(MenuResourceDetails), resourceCulture);
    }

    internal static string MenuResourceDetailsTip() {
        return GetResourceManager().GetString(nameof(MenuResourceDetailsTip), resourceCulture);
    }

    internal static string MenuResourceEdit() {
        return GetResourceManager().GetString(nameof(MenuResourceEdit), resourceCulture);
    }

    internal static string MenuResourceExport() {
        return GetResourceManager().GetString(nameof(MenuResourceExport), resourceCulture);
    }

    internal static string MenuResourceExportTip() {
        return GetResourceManager().GetString(nameof(MenuResourceExportTip), resourceCulture);
    }

    internal static string MenuResourceInfo() {
        return GetResourceManager().GetString(nameof(MenuResourceInfo), resourceCulture);
    }

    internal static string MenuResourcePreview() {
        return GetResourceManager().GetString(nameof(MenuResourcePreview), resourceCulture);
    }

    internal static string MenuResourceRename() {
        return GetResourceManager().GetString(nameof(MenuResourceRename), resourceCulture);
    }

    internal static string MenuResourceReplace() {
        return GetResourceManager().GetString(nameof(MenuResourceReplace), resourceCulture);
    }

    /// <summary>
    /// MenuResourceRevert and MenuResourceRevertAll are separate from RevertLabel and the
    /// AskRevertAll pair.
    /// </summary>
    internal static string MenuResourceRevert() {
        return GetResourceManager().GetString(nameof(MenuResourceRevert), resourceCulture);
    }

    internal static string MenuResourceRevertAll() {
        return GetResourceManager().GetString(nameof(MenuResourceRevertAll), resourceCulture);
    }

    /// <summary>
    /// MenuTools and MenuToolsOptions are separate from the plain Options key.
    /// </summary>
    internal static string MenuTools() {
        return GetResourceManager().GetString(nameof(MenuTools), resourceCulture);
    }

    internal static string MenuToolsOptions() {
        return GetResourceManager().GetString(nameof(MenuToolsOptions), resourceCulture);
    }

    /// <summary>
    /// MenuView opens the view captions for Back, Forward, CollapseAll, ExpandAll, frames and zoom.
    /// </summary>
    internal static string MenuView() {
        return GetResourceManager().GetString(nameof(MenuView), resourceCulture);
    }

    internal static string MenuViewBack() {
        return GetResourceManager().GetString(nameof(MenuViewBack), resourceCulture);
    }

    internal static string MenuViewBackTip() {
        return GetResourceManager().GetString(nameof(MenuViewBackTip), resourceCulture);
    }

    internal static string MenuViewCollapseAll() {
        return GetResourceManager().GetString(nameof(MenuViewCollapseAll), resourceCulture);
    }

    internal static string MenuViewExpandAll() {
        return GetResourceManager().GetString(nameof(MenuViewExpandAll), resourceCulture);
    }

    internal static string MenuViewForward() {
        return GetResourceManager().GetString(nameof(MenuViewForward), resourceCulture);
    }

    internal static string MenuViewForwardTip() {
        return GetResourceManager().GetString(nameof(MenuViewForwardTip), resourceCulture);
    }

    /// <summary>
    /// MenuViewNextFrame and MenuViewPreviousFrame are independent entries.
    /// </summary>
    internal static string MenuViewNextFrame() {
        return GetResourceManager().GetString(nameof(MenuViewNextFrame), resourceCulture);
    }

    internal static string MenuViewPreviousFrame() {
        return GetResourceManager().GetString(nameof(MenuViewPreviousFrame), resourceCulture);
    }

    /// <summary>
    /// MenuViewZoomIn and MenuViewZoomOut are separate from ZoomInToolTip and ZoomOutToolTip.
    /// </summary>
    internal static string MenuViewZoomIn() {
        return GetResourceManager().GetString(nameof(MenuViewZoomIn), resourceCulture);
    }

    internal static string MenuViewZoomOut() {
        return GetResourceManager().GetString(nameof(MenuViewZoomOut), resourceCulture);
    }

    internal static string MessageColumn() {
        return GetResourceManager().GetString(nameof(MessageColumn), resourceCulture);
    }

    /// <summary>
    /// miFind uses a lowercase prefix, so its key is miFind exactly and differs from MenuEditFind.
    /// </summary>
    internal static string miFind() {
        return GetResourceManager().GetString(nameof(miFind), resourceCulture);
    }

    /// <summary>
    /// MissingDataSection returns the stored message unchanged.
    /// </summary>
    internal static string MissingDataSection() {
        return GetResourceManager().GetString(nameof(MissingDataSection), resourceCulture);
    }

    /// <summary>
    /// MissingFormName and NoFormToSave are two separate messages.
    /// </summary>
    internal static string MissingFormName() {
        return GetResourceManager().GetString(nameof(MissingFormName), resourceCulture);
    }

    /// <summary>
    /// mnuHex and mnuTextEncoding keep their lowercase prefix in the key.
    /// </summary>
    internal static string mnuHex() {
        return GetResourceManager().GetString(nameof(mnuHex), resourceCulture);
    }

    internal static string mnuTextEncoding() {
        return GetResourceManager().GetString(nameof(mnuTextEncoding), resourceCulture);
    }

    /// <summary>
    /// NameColumnHeader is one of the ColumnHeader keys.
    /// </summary>
    internal static string NameColumnHeader() {
        return GetResourceManager().GetString(nameof(NameColumnHeader), resourceCulture);
    }

    /// <summary>
    /// NamedItemsGroup is separate from NamedItemTipFormat, which is named as a format string.
    /// </summary>
    internal static string NamedItemsGroup() {
        return GetResourceManager().GetString(nameof(NamedItemsGroup), resourceCulture);
    }

    internal static string NamedItemTipFormat() {
        return GetResourceManager().GetString(nameof(NamedItemTipFormat), resourceCulture);
    }

    internal static string NoFormToSave() {
        return GetResourceManager().GetString(nameof(NoFormToSave), resourceCulture);
    }

    /// <summary>
    /// NoImage and NoImageSelected are two separate messages.
    /// </summary>
    internal static string NoImage() {
        return GetResourceManager().GetString(nameof(NoImage), resourceCulture);
    }

    internal static string NoImageSelected() {
        return GetResourceManager().GetString(nameof(NoImageSelected), resourceCulture);
    }

    /// <summary>
    /// NoInvertHeader belongs with the other Header keys.
    /// </summary>
    internal static string NoInvertHeader() {
        return GetResourceManager().GetString(nameof(NoInvertHeader), resourceCulture);
    }

    internal static string OkText() {
        return GetResourceManager().GetString(nameof(OkText), resourceCulture);
    }

    /// <summary>
    /// OpenDialogTitle, OpenDialogTitleLoader and OpenFileTitle are three separate captions.
    /// </summary>
    internal static string OpenDialogTitle() {
        return GetResourceManager().GetString(nameof(OpenDialogTitle), resourceCulture);
    }

    internal static string OpenDialogTitleLoader() {
        return GetResourceManager().GetString(nameof(OpenDialogTitleLoader), resourceCulture);
    }

    internal static string OpenFileTitle() {
        return GetResourceManager().GetString(nameof(OpenFileTitle), resourceCulture);
    }

    /// <summary>
    /// OpenFolderNoResourceFiles is fetched by its exact name.
    /// </summary>
    internal static string OpenFolderNoResourceFiles() {
        return GetResourceManager().GetString(nameof(OpenFolderNoResourceFiles), resourceCulture);
    }

    /// <summary>
    /// OpenImage is separate from ImportImage.
    /// </summary>
    internal static string OpenImage() {
        return GetResourceManager().GetString(nameof(OpenImage), resourceCulture);
    }

    internal static string Options() {
        return GetResourceManager().GetString(nameof(Options), resourceCulture);
    }

    /// <summary>
    /// OverwritePrompt returns the stored question unchanged.
    /// </summary>
    internal static string OverwritePrompt() {
        return GetResourceManager().GetString(nameof(OverwritePrompt), resourceCulture);
    }

    /// <summary>
    /// PaletteLabel is read by its own name.
    /// </summary>
    internal static string PaletteLabel() {
        return GetResourceManager().GetString(nameof(PaletteLabel), resourceCulture);
    }

    /// <summary>
    /// Paste, PasteLabel, PasteTitle, PasteImage, PasteImageTooltip, MenuEditPaste and GetPasteText
    /// are all separate entries for pasting.
    /// </summary>
    internal static string Paste() {
        return GetResourceManager().GetString(nameof(Paste), resourceCulture);
    }

    internal static string PasteImage() {
        return GetResourceManager().GetString(nameof(PasteImage), resourceCulture);
    }

    internal static string PasteImageTooltip() {
        return GetResourceManager().GetString(nameof(PasteImageTooltip), resourceCulture);
    }

    internal static string PasteLabel() {
        return GetResourceManager().GetString(nameof(PasteLabel), resourceCulture);
    }

    internal static string PasteTitle() {
        return GetResourceManager().GetString(nameof(PasteTitle), resourceCulture);
    }

    /// <summary>
    /// PencilTool is one of the Tool keys.
    /// </summary>
    internal static string PencilTool() {
        return GetResourceManager().GetString(nameof(PencilTool), resourceCulture);
    }

    /// <summary>
    /// PickResourceNone is fetched by its exact name.
    /// </summary>
    internal static string PickResourceNone() {
        return GetResourceManager().GetString(nameof(PickResourceNone), resourceCulture);
    }

    /// <summary>
    /// PixelGridToolTip is a single tooltip key with no caption partner here.
    /// </summary>
    internal static string PixelGridToolTip() {
        return GetResourceManager().GetString(nameof(PixelGridToolTip), resourceCulture);
    }

    /// <summary>
    /// PluralSuffix returns whatever suffix text the resources hold for the culture, and nothing
    /// here appends it to anything.
    /// </summary>
    internal static string PluralSuffix() {
        return GetResourceManager().GetString(nameof(PluralSuffix), resourceCulture);
    }

    /// <summary>
    /// PrimaryAliasLabel and PrimaryAliasTip pair like PrimaryNameLabel and PrimaryNameTip.
    /// </summary>
    internal static string PrimaryAliasLabel() {
        return GetResourceManager().GetString(nameof(PrimaryAliasLabel), resourceCulture);
    }

    internal static string PrimaryAliasTip() {
        return GetResourceManager().GetString(nameof(PrimaryAliasTip), resourceCulture);
    }

    /// <summary>
    /// PrimaryColorToolTip sits with SecondaryColorToolTip and SwapColorsToolTip.
    /// </summary>
    internal static string PrimaryColorToolTip() {
        return GetResourceManager().GetString(nameof(PrimaryColorToolTip), resourceCulture);
    }

    /// <summary>
    /// PrimaryGroup is one of the Group keys.
    /// </summary>
    internal static string PrimaryGroup() {
        return GetResourceManager().GetString(nameof(PrimaryGroup), resourceCulture);
    }

    internal static string PrimaryNameLabel() {
        return GetResourceManager().GetString(nameof(PrimaryNameLabel), resourceCulture);
    }

    internal static string PrimaryNameTip() {
        return GetResourceManager().GetString(nameof(PrimaryNameTip), resourceCulture);
    }

    /// <summary>
    /// ProductVersionLabel and ProductVersionTip pair the same way as FileVersionLabel and
    /// FileVersionTip.
    /// </summary>
    internal static string ProductVersionLabel() {
        return GetResourceManager().GetString(nameof(ProductVersionLabel), resourceCulture);
    }

    internal static string ProductVersionTip() {
        return GetResourceManager().GetString(nameof(ProductVersionTip), resourceCulture);
    }

    /// <summary>
    /// PropertiesLabel and PropertiesTab are two separate captions.
    /// </summary>
    internal static string PropertiesLabel() {
        return GetResourceManager().GetString(nameof(PropertiesLabel), resourceCulture);
    }

    internal static string PropertiesTab() {
        return GetResourceManager().GetString(nameof(PropertiesTab), resourceCulture);
    }

    /// <summary>
    /// RectangleTool is one of the Tool keys.
    /// </summary>
    internal static string RectangleTool() {
        return GetResourceManager().GetString(nameof(RectangleTool), resourceCulture);
    }

    /// <summary>
    /// Remove, RemoveButton, RemoveImage and RemoveImageTooltip are four separate entries.
    /// </summary>
    internal static string Remove() {
        return GetResourceManager().GetString(nameof(Remove), resourceCulture);
    }

    internal static string RemoveButton() {
        return GetResourceManager().GetString(nameof(RemoveButton), resourceCulture);
    }

    internal static string RemoveImage() {
        return GetResourceManager().GetString(nameof(RemoveImage), resourceCulture);
    }

    internal static string RemoveImageTooltip() {
        return GetResourceManager().GetString(nameof(RemoveImageTooltip), resourceCulture);
    }

    /// <summary>
    /// RenameLabel and RenameTitle are separate from MenuResourceRename.
    /// </summary>
    internal static string RenameLabel() {
        return GetResourceManager().GetString(nameof(RenameLabel), resourceCulture);
    }

    internal static string RenameTitle() {
        return GetResourceManager().GetString(nameof(RenameTitle), resourceCulture);
    }

    /// <summary>
    /// ReplaceAll, ReplaceAllError and ReplaceAllTooltip share a stem but are fetched
    /// independently.
    /// </summary>
    internal static string ReplaceAll() {
        return GetResourceManager().GetString(nameof(ReplaceAll), resourceCulture);
    }

    internal static string ReplaceAllError() {
        return GetResourceManager().GetString(nameof(ReplaceAllError), resourceCulture);
    }

    internal static string ReplaceAllTooltip() {
        return GetResourceManager().GetString(nameof(ReplaceAllTooltip), resourceCulture);
    }

    /// <summary>
    /// ReplaceColor is separate from the ReplaceAll keys.
    /// </summary>
    internal static string ReplaceColor() {
        return GetResourceManager().GetString(nameof(ReplaceColor), resourceCulture);
    }

    internal static string ReplaceFailedTitle() {
        return GetResourceManager().GetString(nameof(ReplaceFailedTitle), resourceCulture);
    }

    /// <summary>
    /// ReplaceFileTitle and ReplaceLabel are separate from MenuResourceReplace.
    /// </summary>
    internal static string ReplaceFileTitle() {
        return GetResourceManager().GetString(nameof(ReplaceFileTitle), resourceCulture);
    }

    internal static string ReplaceLabel() {
        return GetResourceManager().GetString(nameof(ReplaceLabel), resourceCulture);
    }

    /// <summary>
    /// ResourceExistsMessage returns the stored message unchanged.
    /// </summary>
    internal static string ResourceExistsMessage() {
        return GetResourceManager().GetString(nameof(ResourceExistsMessage), resourceCulture);
    }

    /// <summary>
    /// ResourceFileEntry and ResourceFilesRoot are two distinct keys differing in more than a
    /// plural.
    /// </summary>
    internal static string ResourceFileEntry() {
        return GetResourceManager().GetString(nameof(ResourceFileEntry), resourceCulture);
    }

    internal static string ResourceFilesRoot() {
        return GetResourceManager().GetString(nameof(ResourceFilesRoot), resourceCulture);
    }

    /// <summary>
    /// RevertLabel is a separate caption from MenuResourceRevert.
    /// </summary>
    internal static string RevertLabel() {
        return GetResourceManager().GetString(nameof(RevertLabel), resourceCulture);
    }

    /// <summary>
    /// Rotate180, RotateClockwise and RotateCounterClockwise are three separate entries.
    /// </summary>
    internal static string Rotate180() {
        return GetResourceManager().GetString(nameof(Rotate180), resourceCulture);
    }

    internal static string RotateClockwise() {
        return GetResourceManager().GetString(nameof(RotateClockwise), resourceCulture);
    }

    internal static string RotateCounterClockwise() {
        return GetResourceManager().GetString(nameof(RotateCounterClockwise), resourceCulture);
    }

    /// <summary>
    /// SaveAllLabel and SaveAllTooltip pair a caption with its tooltip.
    /// </summary>
    internal static string SaveAllLabel() {
        return GetResourceManager().GetString(nameof(SaveAllLabel), resourceCulture);
    }

    internal static string SaveAllTooltip() {
        return GetResourceManager().GetString(nameof(SaveAllTooltip), resourceCulture);
    }

    /// <summary>
    /// SaveAsDialogTitle and SaveAsFailedTitle share a stem but are independent.
    /// </summary>
    internal static string SaveAsDialogTitle() {
        return GetResourceManager().GetString(nameof(SaveAsDialogTitle), resourceCulture);
    }

    internal static string SaveAsFailedTitle() {
        return GetResourceManager().GetString(nameof(SaveAsFailedTitle), resourceCulture);
    }

    /// <summary>
    /// SaveFailedTitle belongs with the other FailedTitle captions.
    /// </summary>
    internal static string SaveFailedTitle() {
        return GetResourceManager().GetString(nameof(SaveFailedTitle), resourceCulture);
    }

    /// <summary>
    /// SaveFilterExecutable and SaveFilterResource are two separate filter texts; their contents
    /// come straight from the resources.
    /// </summary>
    internal static string SaveFilterExecutable() {
        return GetResourceManager().GetString(nameof(SaveFilterExecutable), resourceCulture);
    }

    internal static string SaveFilterResource() {
        return GetResourceManager().GetString(nameof(SaveFilterResource), resourceCulture);
    }

    /// <summary>
    /// SaveLabel and SaveTooltip pair a caption with its tooltip.
    /// </summary>
    internal static string SaveLabel() {
        return GetResourceManager().GetString(nameof(SaveLabel), resourceCulture);
    }

    /// <summary>
    /// SaveNotSupported and SaveNotSupportedTitle pair a message with its caption.
    /// </summary>
    internal static string SaveNotSupported() {
        return GetResourceManager().GetString(nameof(SaveNotSupported), resourceCulture);
    }

    internal static string SaveNotSupportedTitle() {
        return GetResourceManager().GetString(nameof(SaveNotSupportedTitle), resourceCulture);
    }

    internal static string SaveTooltip() {
        return GetResourceManager().GetString(nameof(SaveTooltip), resourceCulture);
    }

    /// <summary>
    /// ScaleImage, ScaleImagePrompt and ScaleImageTitle form the same trio shape as Hue and
    /// Brightness.
    /// </summary>
    internal static string ScaleImage() {
        return GetResourceManager().GetString(nameof(ScaleImage), resourceCulture);
    }

    internal static string ScaleImagePrompt() {
        return GetResourceManager().GetString(nameof(ScaleImagePrompt), resourceCulture);
    }

    internal static string ScaleImageTitle() {
        return GetResourceManager().GetString(nameof(ScaleImageTitle), resourceCulture);
    }

    /// <summary>
    /// SearchAs and SearchNotFound are separate from the sfb keys.
    /// </summary>
    internal static string SearchAs() {
        return GetResourceManager().GetString(nameof(SearchAs), resourceCulture);
    }

    internal static string SearchNotFound() {
        return GetResourceManager().GetString(nameof(SearchNotFound), resourceCulture);
    }

    /// <summary>
    /// SecondaryColorToolTip is the counterpart key to PrimaryColorToolTip.
    /// </summary>
    internal static string SecondaryColorToolTip() {
        return GetResourceManager().GetString(nameof(SecondaryColorToolTip), resourceCulture);
    }

    /// <summary>
    /// SelectAll, SelectNone, GetSelectAllText and MenuEditSelectAll are separate entries.
    /// </summary>
    internal static string SelectAll() {
        return GetResourceManager().GetString(nameof(SelectAll), resourceCulture);
    }

    /// <summary>
    /// SelectionTool is one of the Tool keys.
    /// </summary>
    internal static string SelectionTool() {
        return GetResourceManager().GetString(nameof(SelectionTool), resourceCulture);
    }

    internal static string SelectNone() {
        return GetResourceManager().GetString(nameof(SelectNone), resourceCulture);
    }

    /// <summary>
    /// SelectSourceImage returns the stored text unchanged.
    /// </summary>
    internal static string SelectSourceImage() {
        return GetResourceManager().GetString(nameof(SelectSourceImage), resourceCulture);
    }

    /// <summary>
    /// SettingLabel1 to SettingLabel6 and SettingTip1 to SettingTip6 carry their digit in the key;
    /// SettingsGroup, with an s, is a different key.
    /// </summary>
    internal static string SettingLabel1() {
        return GetResourceManager().GetString(nameof(SettingLabel1), resourceCulture);
    }

    internal static string SettingLabel2() {
        return GetResourceManager().GetString(nameof(SettingLabel2), resourceCulture);
    }

    internal static string SettingLabel3() {
        return GetResourceManager().GetString(nameof(SettingLabel3), resourceCulture);
    }

    internal static string SettingLabel4() {
        return GetResourceManager().GetString(nameof(SettingLabel4), resourceCulture);
    }

    internal static string SettingLabel5() {
        return GetResourceManager().GetString(nameof(SettingLabel5), resourceCulture);
    }

    internal static string SettingLabel6() {
        return GetResourceManager().GetString(nameof(SettingLabel6), resourceCulture);
    }

    internal static string SettingsGroup() {
        return GetResourceManager().GetString(nameof(SettingsGroup), resourceCulture);
    }

    internal static string SettingTip1() {
        return GetResourceManager().GetString(nameof(SettingTip1), resourceCulture);
    }

    internal static string SettingTip2() {
        return GetResourceManager().GetString(nameof(SettingTip2), resourceCulture);
    }

    internal static string SettingTip3() {
        return GetResourceManager().GetString(nameof(SettingTip3), resourceCulture);
    }

    internal static string SettingTip4() {
        return GetResourceManager().GetString(nameof(SettingTip4), resourceCulture);
    }

    internal static string SettingTip5() {
        return GetResourceManager().GetString(nameof(SettingTip5), resourceCulture);
    }

    internal static string SettingTip6() {
        return GetResourceManager().GetString(nameof(SettingTip6), resourceCulture);
    }

    /// <summary>
    /// The sfb accessors keep their lowercase prefix in the key, so sfbHexBytes and HexBytes are
    /// two entries.
    /// </summary>
    internal static string sfbCaseInsensitive() {
        return GetResourceManager().GetString(nameof(sfbCaseInsensitive), resourceCulture);
    }

    internal static string sfbEmpty() {
        return GetResourceManager().GetString(nameof(sfbEmpty), resourceCulture);
    }

    internal static string sfbEncoding() {
        return GetResourceManager().GetString(nameof(sfbEncoding), resourceCulture);
    }

    internal static string sfbHexBytes() {
        return GetResourceManager().GetString(nameof(sfbHexBytes), resourceCulture);
    }

    internal static string sfbParseHex() {
        return GetResourceManager().GetString(nameof(sfbParseHex), resourceCulture);
    }

    internal static string sfbSearchFor() {
        return GetResourceManager().GetString(nameof(sfbSearchFor), resourceCulture);
    }

    internal static string sfbSearchKind() {
        return GetResourceManager().GetString(nameof(sfbSearchKind), resourceCulture);
    }

    /// <summary>
    /// ShiftHeader belongs with the other Header keys.
    /// </summary>
    internal static string ShiftHeader() {
        return GetResourceManager().GetString(nameof(ShiftHeader), resourceCulture);
    }

    /// <summary>
    /// SizeExistsFormat is named as a format string; SizeMismatch and SizePrompt are plain keys.
    /// </summary>
    internal static string SizeExistsFormat() {
        return GetResourceManager().GetString(nameof(SizeExistsFormat), resourceCulture);
    }

    internal static string SizeMismatch() {
        return GetResourceManager().GetString(nameof(SizeMismatch), resourceCulture);
    }

    internal static string SizePrompt() {
        return GetResourceManager().GetString(nameof(SizePrompt), resourceCulture);
    }

    /// <summary>
    /// StandardKeyTip1 to StandardKeyTip12 sort the same way as ElementHint, so 10, 11 and 12 come
    /// right after 1 and before 2.
    /// </summary>
    internal static string StandardKeyTip1() {
        return GetResourceManager().GetString(nameof(StandardKeyTip1), resourceCulture);
    }

    internal static string StandardKeyTip10() {
        return GetResourceManager().GetString(nameof(StandardKeyTip10), resourceCulture);
    }

    internal static string StandardKeyTip11() {
        return GetResourceManager().GetString(nameof(StandardKeyTip11), resourceCulture);
    }

    internal static string StandardKeyTip12() {
        return GetResourceManager().GetString(nameof(StandardKeyTip12), resourceCulture);
    }

    internal static string StandardKeyTip2() {
        return GetResourceManager().GetString(nameof(StandardKeyTip2), resourceCulture);
    }

    internal static string StandardKeyTip3() {
        return GetResourceManager().GetString(nameof(StandardKeyTip3), resourceCulture);
    }

    internal static string StandardKeyTip4() {
        return GetResourceManager().GetString(nameof(StandardKeyTip4), resourceCulture);
    }

    internal static string StandardKeyTip5() {
        return GetResourceManager().GetString(nameof(StandardKeyTip5), resourceCulture);
    }

    internal static string StandardKeyTip6() {
        return GetResourceManager().GetString(nameof(StandardKeyTip6), resourceCulture);
    }

    internal static string StandardKeyTip7() {
        return GetResourceManager().GetString(nameof(StandardKeyTip7), resourceCulture);
    }

    internal static string StandardKeyTip8() {
        return GetResourceManager().GetString(nameof(StandardKeyTip8), resourceCulture);
    }

    internal static string StandardKeyTip9() {
        return GetResourceManager().GetString(nameof(StandardKeyTip9), resourceCulture);
    }

    /// <summary>
    /// StatusBusyIndicator opens the Status family, which runs through StatusTypeEntries; each
    /// status text is its own entry.
    /// </summary>
    internal static string StatusBusyIndicator() {
        return GetResourceManager().GetString(nameof(StatusBusyIndicator), resourceCulture);
    }

    internal static string StatusDocumentEntries() {
        return GetResourceManager().GetString(nameof(StatusDocumentEntries), resourceCulture);
    }

    internal static string StatusEditorModified() {
        return GetResourceManager().GetString(nameof(StatusEditorModified), resourceCulture);
    }

    internal static string StatusEntry() {
        return GetResourceManager().GetString(nameof(StatusEntry), resourceCulture);
    }

    internal static string StatusModifiedEntries() {
        return GetResourceManager().GetString(nameof(StatusModifiedEntries), resourceCulture);
    }

    internal static string StatusOpening() {
        return GetResourceManager().GetString(nameof(StatusOpening), resourceCulture);
    }

    internal static string StatusReadOnly() {
        return GetResourceManager().GetString(nameof(StatusReadOnly), resourceCulture);
    }

    internal static string StatusReady() {
        return GetResourceManager().GetString(nameof(StatusReady), resourceCulture);
    }

    internal static string StatusSaved() {
        return GetResourceManager().GetString(nameof(StatusSaved), resourceCulture);
    }

    internal static string StatusTypeEntries() {
        return GetResourceManager().GetString(nameof(StatusTypeEntries), resourceCulture);
    }

    /// <summary>
    /// StringsGroup is one of the Group keys.
    /// </summary>
    internal static string StringsGroup() {
        return GetResourceManager().GetString(nameof(StringsGroup), resourceCulture);
    }

    internal static string SwapColorsToolTip() {
        return GetResourceManager().GetString(nameof(SwapColorsToolTip), resourceCulture);
    }

    /// <summary>
    /// TabCloseOthers, TabCopyFullPath and TabOpenFolderContaining are three separate captions.
    /// </summary>
    internal static string TabCloseOthers() {
        return GetResourceManager().GetString(nameof(TabCloseOthers), resourceCulture);
    }

    internal static string TabCopyFullPath() {
        return GetResourceManager().GetString(nameof(TabCopyFullPath), resourceCulture);
    }

    internal static string TabOpenFolderContaining() {
        return GetResourceManager().GetString(nameof(TabOpenFolderContaining), resourceCulture);
    }

    /// <summary>
    /// TextColumnHeader is one of the ColumnHeader keys.
    /// </summary>
    internal static string TextColumnHeader() {
        return GetResourceManager().GetString(nameof(TextColumnHeader), resourceCulture);
    }

    /// <summary>
    /// TextElementNewDefault and TextElementNewTitle are two separate keys.
    /// </summary>
    internal static string TextElementNewDefault() {
        return GetResourceManager().GetString(nameof(TextElementNewDefault), resourceCulture);
    }

    internal static string TextElementNewTitle() {
        return GetResourceManager().GetString(nameof(TextElementNewTitle), resourceCulture);
    }

    /// <summary>
    /// TileSizeLabel and TileSizeToolTip pair a caption with its tooltip.
    /// </summary>
    internal static string TileSizeLabel() {
        return GetResourceManager().GetString(nameof(TileSizeLabel), resourceCulture);
    }

    internal static string TileSizeToolTip() {
        return GetResourceManager().GetString(nameof(TileSizeToolTip), resourceCulture);
    }

    /// <summary>
    /// TitleLabel and TitleTip follow the Label and Tip pairing.
    /// </summary>
    internal static string TitleLabel() {
        return GetResourceManager().GetString(nameof(TitleLabel), resourceCulture);
    }

    internal static string TitleTip() {
        return GetResourceManager().GetString(nameof(TitleTip), resourceCulture);
    }

    /// <summary>
    /// The tlb accessors keep their lowercase prefix in the key; the family runs through kind,
    /// node, parameter, parse and type texts down to tlbTypeVt.
    /// </summary>
    internal static string tlbArrow() {
        return GetResourceManager().GetString(nameof(tlbArrow), resourceCulture);
    }

    internal static string tlbFind() {
        return GetResourceManager().GetString(nameof(tlbFind), resourceCulture);
    }

    internal static string tlbFindTooltip() {
        return GetResourceManager().GetString(nameof(tlbFindTooltip), resourceCulture);
    }

    internal static string tlbKindAlias() {
        return GetResourceManager().GetString(nameof(tlbKindAlias), resourceCulture);
    }

    internal static string tlbKindCoClass() {
        return GetResourceManager().GetString(nameof(tlbKindCoClass), resourceCulture);
    }

    internal static string tlbKindDispatch() {
        return GetResourceManager().GetString(nameof(tlbKindDispatch), resourceCulture);
    }

    internal static string tlbKindEnum() {
        return GetResourceManager().GetString(nameof(tlbKindEnum), resourceCulture);
    }

    internal static string tlbKindInterface() {
        return GetResourceManager().GetString(nameof(tlbKindInterface), resourceCulture);
    }

    internal static string tlbKindModule() {
        return GetResourceManager().GetString(nameof(tlbKindModule), resourceCulture);
    }

    internal static string tlbKindRecord() {
        return GetResourceManager().GetString(nameof(tlbKindRecord), resourceCulture);
    }

    internal static string tlbKindUnion() {
        return GetResourceManager().GetString(nameof(tlbKindUnion), resourceCulture);
    }

    internal static string tlbNodeLibrary() {
        return GetResourceManager().GetString(nameof(tlbNodeLibrary), resourceCulture);
    }

    internal static string tlbNodeUnknown() {
        return GetResourceManager().GetString(nameof(tlbNodeUnknown), resourceCulture);
    }

    internal static string tlbNodeUnknownFunction() {
        return GetResourceManager().GetString(nameof(tlbNodeUnknownFunction), resourceCulture);
    }

    internal static string tlbNodeUnknownVariable() {
        return GetResourceManager().GetString(nameof(tlbNodeUnknownVariable), resourceCulture);
    }

    internal static string tlbNodeUnnamed() {
        return GetResourceManager().GetString(nameof(tlbNodeUnnamed), resourceCulture);
    }

    /// <summary>
    /// tlbParamClose, tlbParamOpen and tlbParamSeparator are three separate entries, so each piece
    /// of punctuation comes from the resources on its own.
    /// </summary>
    internal static string tlbParamClose() {
        return GetResourceManager().GetString(nameof(tlbParamClose), resourceCulture);
    }

    internal static string tlbParamOpen() {
        return GetResourceManager().GetString(nameof(tlbParamOpen), resourceCulture);
    }

    internal static string tlbParamSeparator() {
        return GetResourceManager().GetString(nameof(tlbParamSeparator), resourceCulture);
    }

    /// <summary>
    /// tlbParseError, tlbParseHRESULT and tlbParseSize are three distinct keys.
    /// </summary>
    internal static string tlbParseError() {
        return GetResourceManager().GetString(nameof(tlbParseError), resourceCulture);
    }

    internal static string tlbParseHRESULT() {
        return GetResourceManager().GetString(nameof(tlbParseHRESULT), resourceCulture);
    }

    internal static string tlbParseSize() {
        return GetResourceManager().GetString(nameof(tlbParseSize), resourceCulture);
    }

    /// <summary>
    /// tlbPointerSuffix is separate from tlbTypePointer.
    /// </summary>
    internal static string tlbPointerSuffix() {
        return GetResourceManager().GetString(nameof(tlbPointerSuffix), resourceCulture);
    }

    /// <summary>
    /// The tlbType keys from tlbTypeBool to tlbTypeVt each read their own entry.
    /// </summary>
    internal static string tlbTypeBool() {
        return GetResourceManager().GetString(nameof(tlbTypeBool), resourceCulture);
    }

    internal static string tlbTypeBstr() {
        return GetResourceManager().GetString(nameof(tlbTypeBstr), resourceCulture);
    }

    internal static string tlbTypeChar() {
        return GetResourceManager().GetString(nameof(tlbTypeChar), resourceCulture);
    }

    internal static string tlbTypeDate() {
        return GetResourceManager().GetString(nameof(tlbTypeDate), resourceCulture);
    }

    internal static string tlbTypeDouble() {
        return GetResourceManager().GetString(nameof(tlbTypeDouble), resourceCulture);
    }

    internal static string tlbTypeFloat() {
        return GetResourceManager().GetString(nameof(tlbTypeFloat), resourceCulture);
    }

    internal static string tlbTypeHResult() {
        return GetResourceManager().GetString(nameof(tlbTypeHResult), resourceCulture);
    }

    internal static string tlbTypeIDispatch() {
        return GetResourceManager().GetString(nameof(tlbTypeIDispatch), resourceCulture);
    }

    internal static string tlbTypeInt() {
        return GetResourceManager().GetString(nameof(tlbTypeInt), resourceCulture);
    }

    internal static string tlbTypeInt64() {
        return GetResourceManager().GetString(nameof(tlbTypeInt64), resourceCulture);
    }

    internal static string tlbTypeIUnknown() {
        return GetResourceManager().GetString(nameof(tlbTypeIUnknown), resourceCulture);
    }

    internal static string tlbTypeLPStr() {
        return GetResourceManager().GetString(nameof(tlbTypeLPStr), resourceCulture);
    }

    internal static string tlbTypeLPWStr() {
        return GetResourceManager().GetString(nameof(tlbTypeLPWStr), resourceCulture);
    }

    internal static string tlbTypePointer() {
        return GetResourceManager().GetString(nameof(tlbTypePointer), resourceCulture);
    }

    internal static string tlbTypeShort() {
        return GetResourceManager().GetString(nameof(tlbTypeShort), resourceCulture);
    }

    internal static string tlbTypeUChar() {
        return GetResourceManager().GetString(nameof(tlbTypeUChar), resourceCulture);
    }

    internal static string tlbTypeUInt() {
        return GetResourceManager().GetString(nameof(tlbTypeUInt), resourceCulture);
    }

    internal static string tlbTypeUInt64() {
        return GetResourceManager().GetString(nameof(tlbTypeUInt64), resourceCulture);
    }

    internal static string tlbTypeUserDefined() {
        return GetResourceManager().GetString(nameof(tlbTypeUserDefined), resourceCulture);
    }

    internal static string tlbTypeUShort() {
        return GetResourceManager().GetString(nameof(tlbTypeUShort), resourceCulture);
    }

    internal static string tlbTypeVariant() {
        return GetResourceManager().GetString(nameof(tlbTypeVariant), resourceCulture);
    }

    internal static string tlbTypeVoid() {
        return GetResourceManager().GetString(nameof(tlbTypeVoid), resourceCulture);
    }

    internal static string tlbTypeVt() {
        return GetResourceManager().GetString(nameof(tlbTypeVt), resourceCulture);
    }

    /// <summary>
    /// TranslationExists and TranslationsGroup are independent of the AddTranslation keys.
    /// </summary>
    internal static string TranslationExists() {
        return GetResourceManager().GetString(nameof(TranslationExists), resourceCulture);
    }

    internal static string TranslationsGroup() {
        return GetResourceManager().GetString(nameof(TranslationsGroup), resourceCulture);
    }

    /// <summary>
    /// TransparentText is read by its exact name.
    /// </summary>
    internal static string TransparentText() {
        return GetResourceManager().GetString(nameof(TransparentText), resourceCulture);
    }

    /// <summary>
    /// Unicode and UnicodeUtf16 are two separate keys.
    /// </summary>
    internal static string Unicode() {
        return GetResourceManager().GetString(nameof(Unicode), resourceCulture);
    }

    internal static string UnicodeUtf16() {
        return GetResourceManager().GetString(nameof(UnicodeUtf16), resourceCulture);
    }

    /// <summary>
    /// Untitled and UntitledDocument are distinct entries.
    /// </summary>
    internal static string Untitled() {
        return GetResourceManager().GetString(nameof(Untitled), resourceCulture);
    }

    internal static string UntitledDocument() {
        return GetResourceManager().GetString(nameof(UntitledDocument), resourceCulture);
    }

    /// <summary>
    /// UseRegularExpressions is separate from MatchCase.
    /// </summary>
    internal static string UseRegularExpressions() {
        return GetResourceManager().GetString(nameof(UseRegularExpressions), resourceCulture);
    }

    /// <summary>
    /// ValueColumnHeader differs from ValueHeader and ValueHeaderTip.
    /// </summary>
    internal static string ValueColumnHeader() {
        return GetResourceManager().GetString(nameof(ValueColumnHeader), resourceCulture);
    }

    internal static string ValueHeader() {
        return GetResourceManager().GetString(nameof(ValueHeader), resourceCulture);
    }

    internal static string ValueHeaderTip() {
        return GetResourceManager().GetString(nameof(ValueHeaderTip), resourceCulture);
    }

    /// <summary>
    /// ViewerCopyLabel is one of the five Copy keys.
    /// </summary>
    internal static string ViewerCopyLabel() {
        return GetResourceManager().GetString(nameof(ViewerCopyLabel), resourceCulture);
    }

    /// <summary>
    /// VirtualKeyHeader belongs with the other Header keys.
    /// </summary>
    internal static string VirtualKeyHeader() {
        return GetResourceManager().GetString(nameof(VirtualKeyHeader), resourceCulture);
    }

    /// <summary>
    /// WarningSymbol returns whatever symbol text the resources hold.
    /// </summary>
    internal static string WarningSymbol() {
        return GetResourceManager().GetString(nameof(WarningSymbol), resourceCulture);
    }

    /// <summary>
    /// WelcomeHint and WelcomeTitle are two separate keys.
    /// </summary>
    internal static string WelcomeHint() {
        return GetResourceManager().GetString(nameof(WelcomeHint), resourceCulture);
    }

    internal static string WelcomeTitle() {
        return GetResourceManager().GetString(nameof(WelcomeTitle), resourceCulture);
    }

    /// <summary>
    /// XmlSchemaTab is fetched by its exact name.
    /// </summary>
    internal static string XmlSchemaTab() {
        return GetResourceManager().GetString(nameof(XmlSchemaTab), resourceCulture);
    }

    /// <summary>
    /// ZoomInToolTip, ZoomOutToolTip and ZoomToFitToolTip are separate from the MenuView zoom
    /// captions.
    /// </summary>
    internal static string ZoomInToolTip() {
        return GetResourceManager().GetString(nameof(ZoomInToolTip), resourceCulture);
    }

    internal static string ZoomOutToolTip() {
        return GetResourceManager().GetString(nameof(ZoomOutToolTip), resourceCulture);
    }

    internal static string ZoomToFitToolTip() {
        // Like every accessor in this class, the result comes straight from GetString with no
        // fallback text.
        return GetResourceManager().GetString(nameof(ZoomToFitToolTip), resourceCulture);
    }
}
