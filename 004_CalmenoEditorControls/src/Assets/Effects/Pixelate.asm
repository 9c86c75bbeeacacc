// Pixelate: the markup bitmap (one pixel a grid cell) is sampled at the centre of its cell, so
// each cell shows as one flat block however far the canvas is stretched, and is drawn at Opacity.
// c0.xy = BitmapSize, c1.x = Opacity, s0 = Input.
ps_2_0
def c2, 0.5, 0, 0, 0
dcl t0.xy
dcl_2d s0
mul r0.xy, t0, c0
frc r1.xy, r0
add r0.xy, r0, -r1
add r0.xy, r0, c2.x
rcp r2.x, c0.x
rcp r2.y, c0.y
mul r0.xy, r0, r2
texld r0, r0, s0
mul r0, r0, c1.x
mov oC0, r0
