/*
 * Build tool, not part of the program: assembles Pixelate.asm into Pixelate.ps, the ps_2_0
 * bytecode that PixelateEffect loads. Built and run with Debian's packages gcc-mingw-w64-x86-64
 * and wine64 (wine's d3dx9_43 D3DXAssembleShader):
 *   x86_64-w64-mingw32-gcc -o AssembleShader.exe AssembleShader.c -ld3dx9_43
 *   /usr/lib/wine/wine64 AssembleShader.exe Pixelate.asm Pixelate.ps
 */
#define COBJMACROS
#include <windows.h>
#include <d3dx9shader.h>
#include <stdio.h>
#include <stdlib.h>

int main(int argc, char **argv)
{
    FILE *f = fopen(argv[1], "rb");
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *src = malloc(n);
    fread(src, 1, n, f);
    fclose(f);

    LPD3DXBUFFER code = NULL, err = NULL;
    HRESULT hr = D3DXAssembleShader(src, n, NULL, NULL, 0, &code, &err);
    if (err)
        fprintf(stderr, "%s\n", (char *)ID3DXBuffer_GetBufferPointer(err));
    if (FAILED(hr))
        return 1;

    f = fopen(argv[2], "wb");
    fwrite(ID3DXBuffer_GetBufferPointer(code), 1, ID3DXBuffer_GetBufferSize(code), f);
    fclose(f);
    return 0;
}
