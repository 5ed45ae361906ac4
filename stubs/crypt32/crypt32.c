/*
 * Stand-in for Windows' DPAPI (CryptProtectData and CryptUnprotectData of Crypt32.dll), which
 * can't be had here: data is protected for the current user with AES-256-GCM (OpenSSL), under a
 * key derived from a per-user secret kept in the user's home and the optional entropy. Only the
 * same user with the same entropy gets the data back; anything else fails as CryptUnprotectData
 * does, returning FALSE with the last error set.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <openssl/evp.h>
#include <openssl/hmac.h>
#include <openssl/rand.h>

/* The DATA_BLOB of Crypt32.cs: the byte count, then the pointer. */
typedef struct {
    int32_t cbData;
    unsigned char *pbData;
} DATA_BLOB;

#define SECRET_SIZE 32
#define IV_SIZE 12
#define TAG_SIZE 16
#define MAGIC "DPA1"
#define ERROR_INVALID_DATA 13

/* Reads the user's secret, creating it (readable by the user only) on first use. */
static int user_secret(unsigned char *secret)
{
    const char *home = getenv("HOME");
    char dir[4096], path[4096];
    if (home == NULL)
        return 0;
    snprintf(dir, sizeof dir, "%s/.crypt32", home);
    snprintf(path, sizeof path, "%s/secret", dir);
    mkdir(dir, 0700);

    int fd = open(path, O_RDONLY);
    if (fd >= 0) {
        ssize_t n = read(fd, secret, SECRET_SIZE);
        close(fd);
        return n == SECRET_SIZE;
    }
    if (RAND_bytes(secret, SECRET_SIZE) != 1)
        return 0;
    fd = open(path, O_WRONLY | O_CREAT | O_EXCL, 0600);
    if (fd < 0)
        return 0;
    ssize_t n = write(fd, secret, SECRET_SIZE);
    close(fd);
    return n == SECRET_SIZE;
}

/* The key: HMAC-SHA256 of the entropy under the user's secret. */
static int derive_key(const DATA_BLOB *entropy, unsigned char *key)
{
    unsigned char secret[SECRET_SIZE];
    unsigned int length = 32;
    if (!user_secret(secret))
        return 0;
    const unsigned char *data = (entropy != NULL && entropy->cbData > 0) ? entropy->pbData : (const unsigned char *)"";
    int size = (entropy != NULL && entropy->cbData > 0) ? entropy->cbData : 0;
    return HMAC(EVP_sha256(), secret, SECRET_SIZE, data, size, key, &length) != NULL;
}

int CryptProtectData(DATA_BLOB *pDataIn, const char *szDataDescr, DATA_BLOB *pOptionalEntropy,
                     void *pvReserved, void *pPromptStruct, int dwFlags, DATA_BLOB *pDataOut)
{
    unsigned char key[32];
    int length = 0, total = 0;
    if (pDataIn == NULL || pDataOut == NULL || pDataIn->cbData < 0 || !derive_key(pOptionalEntropy, key)) {
        errno = ERROR_INVALID_DATA;
        return 0;
    }

    unsigned char *out = malloc(4 + IV_SIZE + TAG_SIZE + pDataIn->cbData + 16);
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int ok = out != NULL && ctx != NULL
        && memcpy(out, MAGIC, 4) != NULL
        && RAND_bytes(out + 4, IV_SIZE) == 1
        && EVP_EncryptInit_ex(ctx, EVP_aes_256_gcm(), NULL, key, out + 4) == 1
        && EVP_EncryptUpdate(ctx, out + 4 + IV_SIZE + TAG_SIZE, &length, pDataIn->pbData, pDataIn->cbData) == 1;
    total = length;
    ok = ok && EVP_EncryptFinal_ex(ctx, out + 4 + IV_SIZE + TAG_SIZE + total, &length) == 1;
    total += length;
    ok = ok && EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_GET_TAG, TAG_SIZE, out + 4 + IV_SIZE) == 1;
    EVP_CIPHER_CTX_free(ctx);
    if (!ok) {
        free(out);
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    pDataOut->pbData = out;
    pDataOut->cbData = 4 + IV_SIZE + TAG_SIZE + total;
    return 1;
}

int CryptUnprotectData(DATA_BLOB *pDataIn, void *ppszDataDescr, DATA_BLOB *pOptionalEntropy,
                       void *pvReserved, void *pPromptStruct, int dwFlags, DATA_BLOB *pDataOut)
{
    unsigned char key[32];
    int length = 0, total = 0;
    if (pDataIn == NULL || pDataOut == NULL || pDataIn->cbData < 4 + IV_SIZE + TAG_SIZE
        || memcmp(pDataIn->pbData, MAGIC, 4) != 0 || !derive_key(pOptionalEntropy, key)) {
        errno = ERROR_INVALID_DATA;
        return 0;
    }

    int size = pDataIn->cbData - 4 - IV_SIZE - TAG_SIZE;
    unsigned char *out = malloc(size + 16);
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int ok = out != NULL && ctx != NULL
        && EVP_DecryptInit_ex(ctx, EVP_aes_256_gcm(), NULL, key, pDataIn->pbData + 4) == 1
        && EVP_DecryptUpdate(ctx, out, &length, pDataIn->pbData + 4 + IV_SIZE + TAG_SIZE, size) == 1
        && EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_TAG, TAG_SIZE, pDataIn->pbData + 4 + IV_SIZE) == 1;
    total = length;
    /* The tag check fails for another user's secret, other entropy or altered data. */
    ok = ok && EVP_DecryptFinal_ex(ctx, out + total, &length) == 1;
    total += length;
    EVP_CIPHER_CTX_free(ctx);
    if (!ok) {
        free(out);
        errno = ERROR_INVALID_DATA;
        return 0;
    }
    pDataOut->pbData = out;
    pDataOut->cbData = total;
    return 1;
}
