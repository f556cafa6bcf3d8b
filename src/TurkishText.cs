// ToUpperInvariant() 'i'yi 'I' yapar; Turkce buyuk harf icin once 'i'->'İ' ve 'ı'->'I' cevrilir.
public static class TurkishText
{
    public static string Upper(string text)
    {
        // Example: "sınır" becomes "SINIR" and "iki" becomes "İKİ"; null input throws.
        return text.Replace('i', 'İ').Replace('ı', 'I').ToUpperInvariant();
    }
}
