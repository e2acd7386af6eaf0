namespace PellaRen
{
}
