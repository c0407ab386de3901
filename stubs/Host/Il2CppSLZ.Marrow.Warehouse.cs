// Stand-in for Il2CppSLZ.Marrow.Warehouse (the game's content ids).
namespace Il2CppSLZ.Marrow.Warehouse
{
    public partial class Barcode
    {
        public Barcode(string id) { ID = id; }
        public string ID { get; set; }
    }
}
