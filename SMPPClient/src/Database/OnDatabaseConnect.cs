/*
 * Callback signature that reports whether a database connection was made.
 */
namespace SMPPClient.Database
{
    public delegate void OnDatabaseConnect(bool connected);
}
