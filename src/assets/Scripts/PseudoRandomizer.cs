using System;
using UnityEngine;

// A port of the HP/Apple ii pseudorandom number generator
// to get 'random' numbers that replicate the original game

public class PseudoRandomizer {

    // These bytes represent the 24bit series of our number
    private byte seed1;
    private byte seed2;
    private byte seed3;
    
    // The carry register 
    private byte carry;

    // The number of cycles we've gone through
    private int iteration;

    // We'll want the ability to set the bytes before we get cracking!
    public PseudoRandomizer(byte s1, byte s2, byte s3) {
        seed1 = s1;
        seed2 = s2;
        seed3 = s3;
    }

    // Setting the seed from an int
    public PseudoRandomizer(int i) {
        setSeedsFromInt(i);
    }

    // Setting the seed from an hexidecimal string
    public PseudoRandomizer(string s) {
        // Throws on text that isn't hex. Only the low 24 bits are kept as seeds.
        int i = int.Parse(s, System.Globalization.NumberStyles.HexNumber);
        setSeedsFromInt(i);
    }

    // Split an int into our three seed bytes
    private void setSeedsFromInt(int i) {
        // For example, 0x123456 gives seed1 0x12, seed2 0x34, seed3 0x56.
        seed1 = (byte) ((i >> 16) & 255);
        seed2 = (byte) ((i >> 8) & 255);
        seed3 = (byte) (i & 255);
    }

    // The main event

    // Returns a number between 0 and 255
    // All new randomisers should be based on this number
    public int random() {
        // Each of 8 rounds counts the set bits of seed3 under the 225 mask. The count's low bit
        // becomes the carry, which enters seed1's bit 0 and ripples through seed2 into seed3.
        // seed1 is then 0..255.
        carry   = 0;
        for (int i = 0; i < 8; i++) {
            byte seed   = 0;
            byte shifty = (byte) (seed3 & 225);
            for (int ii = 0; ii < 8; ii++) {
                shifty = lsl(shifty);
                if (carry != 0) seed++;
            }
            seed    = lsr(seed);

            seed1   = rol(seed1);
            seed2   = rol(seed2);
            seed3   = rol(seed3);
        }
        return seed1;
    }

    // Spin a number of times
    public void spin(int numSpins) {
        // -1 adds 0..59 spins from Unity's generator, so later values no longer follow from the
        // seed alone.
        if (-1 == numSpins) numSpins = UnityEngine.Random.Range(0, 60);
        for (int i = 0; i < numSpins; i++) random();
    }

    public void randomDirectionAndDistance(ref mazeDirectionIndex direction, ref int distance, int maxDistance = 8) {

        direction   = (mazeDirectionIndex) (random() & 3);
        // The masks need powers of two: maxDistance 8 gives 1..8. Each call consumes two values,
        // direction first, so call order changes every later result.
        distance    = (random() & (maxDistance - 1)) + 1;
    }

    public IntVector2 randomMazePosition(int mazeWidth = 32, int mazeHeight = 32) {
        // Width and height must be powers of two; 32 gives 0..31 on each axis.
        return new IntVector2((random() & (mazeWidth - 1)), (random() & (mazeHeight - 1)));
    }

    // Some bitwise stuff obsfucated to a fair-thee-well

    // Logical shift left
    // 7  0
    // [00000000]<-0
    private byte lsl(byte b) {
        carry   = (128 == (b & 128)) ? (byte) 1 : (byte) 0;
        return (byte) (b << 1);
    }

    // Logical shift right
    // [00000000]->0
    // 7  0
    private byte lsr(byte b) {
        carry   = (1 == (b & 1)) ? (byte) 1 : (byte) 0;
        return (byte) (b >> 1);
    }

    // Rotate left
    // 7  0
    // [00000000]<-0
    private byte rol(byte b) {
        byte carry2;
        carry2  = (128 == (b & 128)) ? (byte) 1 : (byte) 0;
        b       = (byte) (b << 1);       
        // The carry from the previous rol or lsr enters bit 0; the outgoing top bit becomes the
        // new carry.
        b       = (byte) (b + carry);
        carry   = carry2;
        return b; 
    }
}
