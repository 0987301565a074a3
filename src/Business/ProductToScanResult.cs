namespace QuaveVex.Revit.XRAY.Business
{
    public class ProductToScanResult
    {
        /// <summary>
        /// Where a scanned value came from: the element directly, one of its materials, or an error.
        /// </summary>
        public enum ScanResult
        {
            unspecified,
            error,
            material,
            direct
        }
    }
}
