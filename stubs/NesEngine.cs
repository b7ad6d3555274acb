// Stand-in for the NES console behind NesEngine (the SharpNES core: 6502 CPU, PPU, joypad).
// It is no emulator: it keeps the cart's bytes and paints the screen in one colour made from the buttons held.
using System;
using System.IO;

public class NesEngine
{
    public Joypad myJoypad = new Joypad();
    public CPU6502 my6502 = new CPU6502();
    public PPU myPPU = new PPU();

    byte[] cart;
    int frame;

    public void LoadCart(Stream stream)
    {
        MemoryStream copy = new MemoryStream();
        stream.CopyTo(copy);
        cart = copy.ToArray();
    }

    // Battery RAM: the stand-in has none, so there is nothing to load.
    public void LoadRam()
    {
    }

    public void StartCart()
    {
        frame = 0;
        Array.Clear(myPPU.offscreenBuffer, 0, myPPU.offscreenBuffer.Length);
    }

    public void RunCart()
    {
        frame++;
        if (!my6502.skip)
        {
            Array.Fill(myPPU.offscreenBuffer, (short)(myJoypad.joypad1_state * 257));
        }
    }
}

public class Joypad
{
    public byte joypad1_state;

    public bool BUTTON_A { set { Press(0, value); } }
    public bool BUTTON_B { set { Press(1, value); } }
    public bool BUTTON_SELECT { set { Press(2, value); } }
    public bool BUTTON_START { set { Press(3, value); } }
    public bool BUTTON_UP { set { Press(4, value); } }
    public bool BUTTON_DOWN { set { Press(5, value); } }
    public bool BUTTON_LEFT { set { Press(6, value); } }
    public bool BUTTON_RIGHT { set { Press(7, value); } }

    void Press(int bit, bool down)
    {
        joypad1_state = (byte)(down ? joypad1_state | 1 << bit : joypad1_state & ~(1 << bit));
    }
}

public class CPU6502
{
    public bool skip;
}

public class PPU
{
    public short[] offscreenBuffer = new short[256 * 240];
}
