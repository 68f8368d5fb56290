namespace ULx
{
   /// <summary>
   /// Composite input kinds returned by DaqDevInfoApi.GetCompositeInputType (0 = no composite input).
   /// </summary>
   public static class CompositeInputType
   {
      /// <summary>Composite input whose counters are read inside the composite scan.</summary>
      public const int CompositeInputWithInternalCounter = 2;
   }
}
