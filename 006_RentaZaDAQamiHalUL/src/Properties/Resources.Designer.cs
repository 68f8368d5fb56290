namespace RentaZa.DAQami.Hal.UL.Properties
{
    /// <summary>
    /// <para>A strongly-typed resource class for looking up device capability strings.</para>
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// <para>Returns the cached ResourceManager instance used by this class.</para>
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RentaZa.DAQami.Hal.UL.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// <para>Overrides the current thread's CurrentUICulture property for all</para>
        /// <para>resource lookups using this strongly typed resource class.</para>
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string BTH_1208LS_Caps
        {
            get
            {
                return ResourceManager.GetString("BTH_1208LS_Caps", resourceCulture);
            }
        }

        public static string DEMO_BD1_Caps
        {
            get
            {
                return ResourceManager.GetString("DEMO_BD1_Caps", resourceCulture);
            }
        }

        public static string E_1608_Caps
        {
            get
            {
                return ResourceManager.GetString("E_1608_Caps", resourceCulture);
            }
        }

        public static string E_DIO24_Caps
        {
            get
            {
                return ResourceManager.GetString("E_DIO24_Caps", resourceCulture);
            }
        }

        public static string E_TC_32_Caps
        {
            get
            {
                return ResourceManager.GetString("E_TC_32_Caps", resourceCulture);
            }
        }

        public static string E_TC_32_Exp_Caps
        {
            get
            {
                return ResourceManager.GetString("E_TC_32_Exp_Caps", resourceCulture);
            }
        }

        public static string MINI_LAB1008_Caps
        {
            get
            {
                return ResourceManager.GetString("MINI_LAB1008_Caps", resourceCulture);
            }
        }

        public static string USB_1024HLS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1024HLS_Caps", resourceCulture);
            }
        }

        public static string USB_1024LS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1024LS_Caps", resourceCulture);
            }
        }

        public static string USB_1208FS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1208FS_Caps", resourceCulture);
            }
        }

        public static string USB_1208FS_PLUS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1208FS_PLUS_Caps", resourceCulture);
            }
        }

        public static string USB_1208HS_2AO_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1208HS_2AO_Caps", resourceCulture);
            }
        }

        public static string USB_1208HS_4AO_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1208HS_4AO_Caps", resourceCulture);
            }
        }

        public static string USB_1208HS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1208HS_Caps", resourceCulture);
            }
        }

        public static string USB_1208LS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1208LS_Caps", resourceCulture);
            }
        }

        public static string USB_1408FS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1408FS_Caps", resourceCulture);
            }
        }

        public static string USB_1408FS_PLUS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1408FS_PLUS_Caps", resourceCulture);
            }
        }

        public static string USB_1608FS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1608FS_Caps", resourceCulture);
            }
        }

        public static string USB_1608FS_PLUS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1608FS_PLUS_Caps", resourceCulture);
            }
        }

        public static string USB_1608G_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1608G_Caps", resourceCulture);
            }
        }

        public static string USB_1608GX_2AO_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1608GX_2AO_Caps", resourceCulture);
            }
        }

        public static string USB_1608GX_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1608GX_Caps", resourceCulture);
            }
        }

        public static string USB_1608HS_2AO_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1608HS_2AO_Caps", resourceCulture);
            }
        }

        public static string USB_1608HS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1608HS_Caps", resourceCulture);
            }
        }

        public static string USB_1616FS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_1616FS_Caps", resourceCulture);
            }
        }

        public static string USB_2001_TC_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2001_TC_Caps", resourceCulture);
            }
        }

        public static string USB_201_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_201_Caps", resourceCulture);
            }
        }

        public static string USB_202_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_202_Caps", resourceCulture);
            }
        }

        public static string USB_2020_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2020_Caps", resourceCulture);
            }
        }

        public static string USB_204_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_204_Caps", resourceCulture);
            }
        }

        public static string USB_205_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_205_Caps", resourceCulture);
            }
        }

        public static string USB_231_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_231_Caps", resourceCulture);
            }
        }

        public static string USB_234_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_234_Caps", resourceCulture);
            }
        }

        public static string USB_2408_2AO_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2408_2AO_Caps", resourceCulture);
            }
        }

        public static string USB_2408_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2408_Caps", resourceCulture);
            }
        }

        public static string USB_2416LS_4AO_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2416LS_4AO_Caps", resourceCulture);
            }
        }

        public static string USB_2416LS_4AO_Exp_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2416LS_4AO_Exp_Caps", resourceCulture);
            }
        }

        public static string USB_2416LS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2416LS_Caps", resourceCulture);
            }
        }

        public static string USB_2416LS_Exp_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2416LS_Exp_Caps", resourceCulture);
            }
        }

        public static string USB_2623_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2623_Caps", resourceCulture);
            }
        }

        public static string USB_2627_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2627_Caps", resourceCulture);
            }
        }

        public static string USB_2633_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2633_Caps", resourceCulture);
            }
        }

        public static string USB_2637_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_2637_Caps", resourceCulture);
            }
        }

        public static string USB_3101_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3101_Caps", resourceCulture);
            }
        }

        public static string USB_3101FS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3101FS_Caps", resourceCulture);
            }
        }

        public static string USB_3102_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3102_Caps", resourceCulture);
            }
        }

        public static string USB_3103_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3103_Caps", resourceCulture);
            }
        }

        public static string USB_3104_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3104_Caps", resourceCulture);
            }
        }

        public static string USB_3105_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3105_Caps", resourceCulture);
            }
        }

        public static string USB_3106_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3106_Caps", resourceCulture);
            }
        }

        public static string USB_3110_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3110_Caps", resourceCulture);
            }
        }

        public static string USB_3112_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3112_Caps", resourceCulture);
            }
        }

        public static string USB_3114_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_3114_Caps", resourceCulture);
            }
        }

        public static string USB_5201_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_5201_Caps", resourceCulture);
            }
        }

        public static string USB_5203_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_5203_Caps", resourceCulture);
            }
        }

        public static string USB_7202_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_7202_Caps", resourceCulture);
            }
        }

        public static string USB_7204_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_7204_Caps", resourceCulture);
            }
        }

        public static string USB_BTH_1208LS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_BTH_1208LS_Caps", resourceCulture);
            }
        }

        public static string USB_CTR04_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_CTR04_Caps", resourceCulture);
            }
        }

        public static string USB_CTR08_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_CTR08_Caps", resourceCulture);
            }
        }

        public static string USB_DIO24_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_DIO24_Caps", resourceCulture);
            }
        }

        public static string USB_DIO24H_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_DIO24H_Caps", resourceCulture);
            }
        }

        public static string USB_DIO32HS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_DIO32HS_Caps", resourceCulture);
            }
        }

        public static string USB_DIO96H_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_DIO96H_Caps", resourceCulture);
            }
        }

        public static string USB_ERB08FS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_ERB08FS_Caps", resourceCulture);
            }
        }

        public static string USB_ERB24FS_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_ERB24FS_Caps", resourceCulture);
            }
        }

        public static string USB_PDISO8_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_PDISO8_Caps", resourceCulture);
            }
        }

        public static string USB_TC_AI_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_TC_AI_Caps", resourceCulture);
            }
        }

        public static string USB_TC_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_TC_Caps", resourceCulture);
            }
        }

        public static string USB_TEMP_AI_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_TEMP_AI_Caps", resourceCulture);
            }
        }

        public static string USB_TEMP_Caps
        {
            get
            {
                return ResourceManager.GetString("USB_TEMP_Caps", resourceCulture);
            }
        }
    }
}
