namespace ULx
{
   /// <summary>
   /// Product ids the controllers treat specially (compared with a controller's device type).
   /// </summary>
   public static class DaqDeviceId
   {
      public const int CioCtr10 = 0x0802;
      public const int CioCtr20 = 0x0804;
   }
}
