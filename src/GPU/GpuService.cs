/*
 * Maps integer grid coordinates to pixel offsets on an accelerator through ILGPU. The constructor
 * builds a context in fast math mode, picks the preferred device, logs its properties and compiles
 * the static per-element kernel once. The instance ComputeOffsets then copies the X and Y arrays
 * to the device, runs that kernel once per output element, waits for it and copies top and left
 * offsets back into the caller's arrays. The mode argument selects one of four axis orientations.
 * Dispose releases the accelerator before the context that created it.
 */
using System;
using ILGPU;
using ILGPU.Runtime;
using Serilog;


namespace PRIVINEX.GPU;

public class GpuService : IDisposable
{
    private readonly Context _context;
    private readonly Accelerator _accelerator;

    private readonly Action<Index1D, ArrayView<float>, ArrayView<float>,
        ArrayView<float>, ArrayView<float>, int, int, int, int, int, int> _computeKernel;

    public GpuService()
    {
        _context = Context.Create(builder => builder.Math(MathMode.Fast));
        // Passing false asks for a non-CPU device when one is available.
        _accelerator = _context.GetPreferredDevice(false).CreateAccelerator(_context);

        PrintAcceleratorInformation(_accelerator);

        // Compiled once here so each call only allocates, launches and copies; the auto-grouped
        // loader picks the group size itself.
        _computeKernel = _accelerator
            .LoadAutoGroupedStreamKernel<Index1D, ArrayView<float>, ArrayView<float>,
                ArrayView<float>, ArrayView<float>, int, int, int, int, int, int>(ComputeOffsets);
    }

    private static void PrintAcceleratorInformation(Accelerator a)
    {
        Serilog.Log.Information("Accelerator Information:");
        Serilog.Log.Information($"Name: {a.Name}");
        Serilog.Log.Information($"Memory Size: {a.MemorySize} bytes");
        Serilog.Log.Information($"Max Threads Per Group: {a.MaxNumThreadsPerGroup}");
        Serilog.Log.Information($"Max Shared Memory Per Group: {a.MaxSharedMemoryPerGroup} bytes");
        Serilog.Log.Information($"Max Grid Size: {a.MaxGridSize}");
        Serilog.Log.Information($"Warp Size: {a.WarpSize}");
    }


    /// <summary>
    /// The kernel runs once per element of topOffsets, so inputX, inputY and leftOffsets must be at
    /// least that long; the caller's two output arrays are overwritten in place.
    /// </summary>
    public void ComputeOffsets(float[] inputX, float[] inputY, float[] topOffsets, float[] leftOffsets, int minX,
        int minY, int gridTileSize, int width, int height, int mode)
    {
        // Each device buffer is disposed when the method returns, so device memory is held only
        // for the length of one call.
        using var deviceInputX = _accelerator.Allocate1D(inputX);
        using var deviceInputY = _accelerator.Allocate1D(inputY);
        using var deviceTopOffsets = _accelerator.Allocate1D<float>(topOffsets.Length);
        using var deviceLeftOffsets = _accelerator.Allocate1D<float>(leftOffsets.Length);

        // Invoke kernel
        _computeKernel(
            (int)deviceTopOffsets.Length,
            deviceInputX.View, deviceInputY.View,
            deviceTopOffsets.View, deviceLeftOffsets.View,
            minX, minY, gridTileSize, width, height, mode);

        // Blocks until the kernel has finished so the results copied back below are complete.
        _accelerator.Synchronize();

        // Retrieve the results
        deviceTopOffsets.CopyToCPU(topOffsets);
        deviceLeftOffsets.CopyToCPU(leftOffsets);
    }

    public void Dispose()
    {
        _accelerator.Dispose();
        _context.Dispose();
    }

    /// <summary>
    /// Runs on the device once per index. Subtracting minX or minY puts the smallest coordinate at
    /// row or column zero, the difference is scaled by gridTileSize, and width or height is used
    /// when an axis is measured back from the far edge.
    /// </summary>
    public static void ComputeOffsets(Index1D index, ArrayView<float> inputX, ArrayView<float> inputY,
        ArrayView<float> topOffsets, ArrayView<float> leftOffsets, int minX, int minY, int gridTileSize, int width,
        int height, int mode)
    {
        switch (mode)
        {
            // Swaps the axes and flips both: X sets top measured up from height, Y sets left
            // measured back from width. With height 100, tile 10, minX 0 and x 0, top is 100 - 10
            // = 90, so the +1 keeps the whole tile inside the map.
            case 2:
                var xValue = inputX[index];
                var yValue = inputY[index];
                topOffsets[index] = height - ((xValue - minX) + 1) * gridTileSize;
                leftOffsets[index] = width - ((yValue - minY) + 1) * gridTileSize;
                break;
            // Y sets top measured up from the bottom edge, while X runs left to right from zero.
            case 3:
                xValue = inputX[index];
                yValue = inputY[index];
                topOffsets[index] = height - ((yValue - minY) + 1) * gridTileSize;
                leftOffsets[index] = (xValue - minX) * gridTileSize;
                break;
            // X maps straight to top and Y to left, with neither axis flipped.
            case 4:
                xValue = inputX[index];
                yValue = inputY[index];
                // x equal to minX gives top 0, so the last row ends at the map's height.
                topOffsets[index] = (xValue - minX) * gridTileSize;
                leftOffsets[index] = (yValue - minY) * gridTileSize;
                break;
            // Any other mode: Y runs down from the top, X runs right to left from width. With
            // width 200, tile 10 and x equal to minX + 2, left is 200 - 30 = 170.
            default:
                xValue = inputX[index];
                yValue = inputY[index];
                topOffsets[index] = (yValue - minY) * gridTileSize;
                leftOffsets[index] = width - ((xValue - minX) + 1) * gridTileSize;
                break;
        }
    }
}
