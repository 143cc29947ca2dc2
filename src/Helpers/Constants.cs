/*
 * Hungarian texts for choosing a photo source: the prompt, camera and gallery.
 */
namespace ZenneBex.Helpers
{
    public static class Constants
    {
        public const string chooseOrTakePickPhotoSource = "Válasszon forrást";
        public const string takePickPhotoSourceCamara = "Kamera";
        public const string takePickPhotoSourceFileBrowse = "Galéria";
    }
}
