// Plain stand-in of the licence server; it is not the server. It always refuses: no add-on is licensed here.
namespace Licencje
{
    public static class SerwerLicencji
    {
        public static bool CzyLicencjonowany(string dodatek, string wersja) => false;
    }
}
