/*
 * Global store for the four exported lists. Init must run before Clear. Clear disposes the lists
 * but keeps the references, so Init is needed again before reuse.
 */
namespace BelroVio
{
    public static class DataCenter
    {
        public static LstJsonComponents     components;
        public static LstJsonGeometrie      geometries;
        public static LstJsonMaterial       materials;
        public static LstTextureMap         texturemap;

        public static void Init()
        {
            components = new LstJsonComponents();
            geometries = new LstJsonGeometrie();
            materials = new LstJsonMaterial();
            texturemap = new LstTextureMap();
        }

        public static void Clear()
        {
            components.Dispose();
            geometries.Dispose();
            materials.Dispose();
            texturemap.Dispose();
        }
    }
}
