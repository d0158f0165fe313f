// Stand-in for the Fujitsu BMC GPIO API (FSCBMCAPI): a BMC whose GPIO lines live in memory.
// Connect succeeds, directions and outputs keep what is set, input GPIO0 reads 1 = on/off button released.
public class FSCBMCAPI
{
    public enum GPIO_Bit { GPIO_0, GPIO_1, GPIO_2, GPIO_3, GPIO_4, GPIO_5, GPIO_6, GPIO_7 }
    public enum GPIO_Direction { GPIO_BIT_INPUT, GPIO_BIT_OUTPUT }
    public enum GPIO_RetVal { GPIO_SUCCESS, GPIO_FAILED, GPIO_INVALID_BMC }

    private static readonly GPIO_Direction[] Direction = new GPIO_Direction[8];
    private static byte Port = 0;

    public static bool ConnectBMCApi() { return true; }

    public static void CheckConnect(ref int canConnect) { canConnect = 1; }

    public static GPIO_RetVal GetGPIODirection(GPIO_Direction[] direction)
    {
        for (int i = 0; i < direction.Length && i < 8; i++) direction[i] = Direction[i];
        return GPIO_RetVal.GPIO_SUCCESS;
    }

    public static GPIO_RetVal SetGPIOBitDirection(GPIO_Bit bit, GPIO_Direction direction)
    {
        Direction[(int)bit] = direction;
        return GPIO_RetVal.GPIO_SUCCESS;
    }

    public static GPIO_RetVal GetGPIOBitDirection(GPIO_Bit bit, GPIO_Direction[] direction)
    {
        direction[0] = Direction[(int)bit];
        return GPIO_RetVal.GPIO_SUCCESS;
    }

    public static GPIO_RetVal ReadGPIOPort(byte[] value)
    {
        // Bit 0 always reads 1 in this stub, whatever ClearGPIOBit stored; a real BMC reports the
        // line's actual level.
        value[0] = (byte)(Port | 0x01);
        return GPIO_RetVal.GPIO_SUCCESS;
    }

    public static GPIO_RetVal SetGPIOBit(GPIO_Bit bit)
    {
        Port |= (byte)(1 << (int)bit);
        return GPIO_RetVal.GPIO_SUCCESS;
    }

    public static GPIO_RetVal ClearGPIOBit(GPIO_Bit bit)
    {
        Port &= (byte)~(1 << (int)bit);
        return GPIO_RetVal.GPIO_SUCCESS;
    }
}
