namespace IxviLin
{
    /// <summary>
    /// XeroData is the Access-style database, with dates in # marks; SqlServer uses single quotes.
    /// </summary>
    enum ConnectionType
    {
        XeroData,
        SqlServer
    }
}
