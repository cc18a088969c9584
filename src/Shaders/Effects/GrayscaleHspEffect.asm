// GrayscaleHspEffect: pixel shader (ps_2_0 assembly) for GrayscaleHspEffect.cs
// s0 = Input, c0.x = Factor (0: input colour, 1: grey), c1.x = Brightness
// grey = HSP perceived brightness P = sqrt(0.299 R^2 + 0.587 G^2 + 0.114 B^2) + Brightness
// WPF gives premultiplied colour, so Brightness is scaled by alpha; alpha is kept.
ps_2_0
def c2, 0.299, 0.587, 0.114, 0
dcl t0.xy
dcl_2d s0
texld r0, t0, s0
mul r1.xyz, r0, r0
dp3 r1.x, r1, c2
rsq r1.y, r1.x
rcp r1.y, r1.y
mad r1.x, c1.x, r0.w, r1.y
add r2.xyz, r1.x, -r0
mad r0.xyz, c0.x, r2, r0
mov oC0, r0
