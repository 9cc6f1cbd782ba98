// Stand-in for the ADOX COM library (Microsoft ADO Ext. for DDL and Security), which Mono
// cannot load. The program only declares a property of this type and calls none of its members.
namespace ADOX
{
    public class Catalog
    {
    }
}
