namespace NewTool
{
    /// <summary>
    /// The categories of plurals used or understood by the PluralFormIndexManager
    /// </summary>
    public enum PluralKind
    {
        /// <summary>
        /// The default plural rule.
        /// </summary>
        Default,
        /// <summary>
        /// Plural rules for Arabic.
        /// </summary>
        Arabic,
        /// <summary>
        /// Plural rules for Czech.
        /// </summary>
        Czech,
        /// <summary>
        /// Plural rules for all Romance languages (French, Italian, Spanish, etc.).
        /// </summary>
        French,
        /// <summary>
        /// Plural rules for Icelandic.
        /// </summary>
        Icelandic,
        /// <summary>
        /// Plural rules for Irish.
        /// </summary>
        Irish,
        /// <summary>
        /// Plural rules for Japanese, Chinese, Korean, and other languages which do not differentiate between one and many.
        /// </summary>
        Japanese,
        /// <summary>
        /// Plural rules for Latvian.
        /// </summary>
        Latvian,
        /// <summary>
        /// Plural rules for Lithuanian.
        /// </summary>
        Lithuanian,
        /// <summary>
        /// Plural rules for Macedonian.
        /// </summary>
        Macedonian,
        /// <summary>
        /// Plural rules for Maltese.
        /// </summary>
        Maltese,
        /// <summary>
        /// Plural rules for Polish.
        /// </summary>
        Polish,
        /// <summary>
        /// Plural rules for Romanian.
        /// </summary>
        Romanian,
        /// <summary>
        /// Plural rules for Russian.
        /// </summary>
        Russian,
        /// <summary>
        /// Plural rules for Slovenian.
        /// </summary>
        Slovenian,
        /// <summary>
        /// Plural rules for Welsh.
        /// </summary>
        Welsh,
    }

    /// <summary>
    /// This enumeration contains plural form indexes that static <see cref="PluralIndexProc">rule methods</see> can and should return to select declensions and grammar forms.
    /// </summary>
    public enum PluralForm
    {
        /// <summary>
        /// Strings in this category are used regardless of context.
        /// </summary>
        Other,
        /// <summary>
        /// This string should be used for 0 of the noun.
        /// </summary>
        Zero,
        /// <summary>
        /// This string should be used for 1 of the noun.
        /// </summary>
        One,
        /// <summary>
        /// This string should be used for 2 of the noun.
        /// </summary>
        Two,
        /// <summary>
        /// This string should be used for a few of the noun.
        /// </summary>
        Few,
        /// <summary>
        /// This string should be used for many of the noun.
        /// </summary>
        Many,
    }

    /// <summary>
    /// A delegate that defines how to get an index from a number for a specific plural rule.
    /// </summary>
    /// <param name="count">Number of objects being displayed.</param>
    /// <returns>
    /// The <see cref="PluralForm"/> that should be applied to the number.
    /// </returns>
    public delegate PluralForm PluralIndexProc(uint count);
}
