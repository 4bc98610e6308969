/* Stand-in for the native engine (see stub.h): the expression language, its variables, namespaces
 * and bound functions. */
#include "stub.h"
#include <ctype.h>
#include <math.h>

typedef WeakType (*NativeFn)(const char* aName, WeakType* aArgs, uint32_t aArgCount);
typedef void (*NamedFn)(const char* aName, void* aPointer);
typedef struct Var { char* mName; WeakType mValue; struct Var* mNext; } Var;
typedef struct Ns { char* mName; uint8_t mKind; uint32_t mObjectId; Var* mVars; struct Ns *mChildren, *mNext; } Ns;
typedef struct Fn { char* mName; NativeFn mFn; struct Fn* mNext; } Fn;

static Ns* gRoot;
static Ns** gStates;
static uint32_t gStateCount;
static Fn* gFns;
static NativeFn gUnknown;
static bool gStrict, gAutoCreate = true, gEval, gConst;
static char** gArena;
static uint32_t gArenaCount;
static const char *gSource, *gAt, *gErrorAt;
static char gParseError[128];
static uint32_t gErrorNumber, gCulpritCount;
static char** gCulprits;

/* Strings made while evaluating live until the next evaluation starts. */
static char* Keep(char* aText)
{
    gArena = realloc(gArena, (gArenaCount + 1) * sizeof(char*));
    return gArena[gArenaCount++] = aText;
}

static void NewEvaluation(void)
{
    while (gArenaCount) free(gArena[--gArenaCount]);
    ArtClearLastError();
}

static WeakType None(void) { return (WeakType){ WNone }; }
static WeakType Int(int64_t aValue, int aType) { return (WeakType){ aType, aValue, 0, NULL }; }
static WeakType Float(double aValue) { return (WeakType){ WFloat, 0, aValue, NULL }; }
static WeakType String(const char* aText) { return (WeakType){ WString, 0, 0, Keep(CopyText(aText)) }; }
static double Number(WeakType aValue) { return aValue.mType == WFloat ? aValue.mFloat : aValue.mInteger; }
static bool Truthy(WeakType aValue) { return aValue.mType == WString ? aValue.mString[0] != 0 : Number(aValue) != 0; }
static int KindOf(WeakType aValue) { return aValue.mType == WFloat ? WInt : aValue.mType; }

static const char* ToText(WeakType aValue)
{
    char lText[64];
    if (aValue.mType == WString) return aValue.mString;
    if (aValue.mType == WBool) return aValue.mInteger ? "true" : "false";
    if (aValue.mType == WInt) snprintf(lText, sizeof lText, "%lld", (long long)aValue.mInteger);
    else snprintf(lText, sizeof lText, "%g", aValue.mFloat);
    return Keep(CopyText(lText));
}

static void FreeVars(Var* aVar)
{
    while (aVar) { Var* lNext = aVar->mNext; free(aVar->mName); free(aVar->mValue.mString); free(aVar); aVar = lNext; }
}

static void FreeNs(Ns* aNs)
{
    while (aNs) { Ns* lNext = aNs->mNext; FreeVars(aNs->mVars); FreeNs(aNs->mChildren); free(aNs->mName); free(aNs); aNs = lNext; }
}

static Ns* Root(void)
{
    if (!gRoot) { gRoot = Alloc(sizeof(Ns)); gRoot->mName = CopyText(""); }
    return gRoot;
}

static void SetValue(Var* aVar, const WeakType* aValue)
{
    if (aValue->mType == WString && aValue->mString == aVar->mValue.mString) return;
    free(aVar->mValue.mString);
    aVar->mValue = *aValue;
    if (aValue->mType == WString) aVar->mValue.mString = CopyText(aValue->mString);
}

static Var* CopyVars(Var* aVar)
{
    if (!aVar) return NULL;
    Var* lCopy = Alloc(sizeof(Var));
    lCopy->mName = CopyText(aVar->mName);
    SetValue(lCopy, &aVar->mValue);
    lCopy->mNext = CopyVars(aVar->mNext);
    return lCopy;
}

static Ns* CopyNs(Ns* aNs, bool aSiblings)
{
    if (!aNs) return NULL;
    Ns* lCopy = Alloc(sizeof(Ns));
    *lCopy = (Ns){ CopyText(aNs->mName), aNs->mKind, aNs->mObjectId, CopyVars(aNs->mVars), CopyNs(aNs->mChildren, true), aSiblings ? CopyNs(aNs->mNext, true) : NULL };
    return lCopy;
}

static Ns* Child(Ns* aNs, const char* aName, size_t aLength)
{
    for (Ns* c = aNs ? aNs->mChildren : NULL; c; c = c->mNext)
        if (strlen(c->mName) == aLength && !strncmp(c->mName, aName, aLength)) return c;
    return NULL;
}

/* The namespace named by the first aLength bytes of a dotted path; an empty path is the global one. */
static Ns* FindNs(const char* aPath, size_t aLength)
{
    Ns* lNs = Root();
    for (const char *p = aPath, *lEnd = aPath + aLength; lNs && p < lEnd;)
    {
        const char* lDot = memchr(p, '.', lEnd - p);
        if (!lDot) lDot = lEnd;
        lNs = Child(lNs, p, lDot - p);
        p = lDot + 1;
    }
    return lNs;
}

static Ns* NsOrFail(const char* aPath)
{
    Ns* lNs = FindNs(aPath, strlen(aPath));
    if (!lNs) FAIL(NULL, "no namespace %s", aPath);
    return lNs;
}

/* Splits "a.b.var" into namespace a.b and the leaf name var. */
static Ns* Parent(const char* aName, const char** aLeaf)
{
    const char* lDot = strrchr(aName, '.');
    *aLeaf = lDot ? lDot + 1 : aName;
    return FindNs(aName, lDot ? lDot - aName : 0);
}

static Var** VarSlot(Ns* aNs, const char* aLeaf)
{
    Var** lSlot = &aNs->mVars;
    while (*lSlot && strcmp((*lSlot)->mName, aLeaf)) lSlot = &(*lSlot)->mNext;
    return lSlot;
}

static Var* FindVar(const char* aName)
{
    const char* lLeaf;
    Ns* lNs = Parent(aName, &lLeaf);
    return lNs ? *VarSlot(lNs, lLeaf) : NULL;
}

static Var* SetVar(const char* aName, const WeakType* aValue)
{
    const char* lLeaf;
    Ns* lNs = Parent(aName, &lLeaf);
    if (!lNs) FAIL(NULL, "no namespace for %s", aName);
    Var** lSlot = VarSlot(lNs, lLeaf);
    if (!*lSlot && !gAutoCreate) FAIL(NULL, "no variable %s", aName);
    if (!*lSlot) { *lSlot = Alloc(sizeof(Var)); (*lSlot)->mName = CopyText(lLeaf); }
    SetValue(*lSlot, aValue);
    return *lSlot;
}

static Fn** FnSlot(const char* aName)
{
    Fn** lSlot = &gFns;
    while (*lSlot && strcmp((*lSlot)->mName, aName)) lSlot = &(*lSlot)->mNext;
    return lSlot;
}

/*
 * Parser and evaluator in one: one function a precedence level, from ';' down to a primary. With
 * gEval off a pass only checks the syntax (and, with gConst, refuses assignment) and may collect
 * culprits; a parsed node is the checked text, run again on each execution.
 */
static bool SyntaxError(const char* aMessage, uint32_t aNumber)
{
    if (!gErrorAt) { gErrorAt = gAt; gErrorNumber = aNumber; snprintf(gParseError, sizeof gParseError, "%s", aMessage); }
    return false;
}

static void Skip(void) { while (isspace((unsigned char)*gAt)) gAt++; }

static bool Accept(const char* aOp)
{
    size_t lLength = strlen(aOp);
    Skip();
    if (strncmp(gAt, aOp, lLength) || (lLength == 1 && strchr("=<>!", *aOp) && gAt[1] == '=')) return false;
    gAt += lLength;
    return true;
}

static size_t NameLength(const char* aAt)
{
    size_t n = 0;
    if (isalpha((unsigned char)*aAt) || *aAt == '_') while (isalnum((unsigned char)aAt[n]) || aAt[n] == '_' || aAt[n] == '.') n++;
    return n;
}

/* Names that are neither variables nor bound functions, each once. */
static void AddCulprit(const char* aName)
{
    for (uint32_t i = 0; i < gCulpritCount; i++) if (!strcmp(gCulprits[i], aName)) return;
    gCulprits = realloc(gCulprits, (gCulpritCount + 2) * sizeof(char*));
    gCulprits[gCulpritCount++] = CopyText(aName);
    gCulprits[gCulpritCount] = NULL;
}

static bool ParseAssign(WeakType* aOut);

static bool Call(const char* aName, WeakType* aOut)
{
    WeakType lArgs[16];
    uint32_t lCount = 0;
    Fn* lFn = *FnSlot(aName);
    if (gCulprits && !lFn) AddCulprit(aName);
    if (!Accept(")"))
        do
        {
            if (lCount == 16) return SyntaxError("more than 16 arguments", 1);
            if (!ParseAssign(&lArgs[lCount++])) return false;
        } while (Accept(","));
    if (lCount && !Accept(")")) return SyntaxError("')' expected", 1);
    if (!gEval) return true;
    if (!lFn && !gUnknown) FAIL(false, "unknown function %s", aName);
    *aOut = (lFn ? lFn->mFn : gUnknown)(aName, lArgs, lCount);
    if (aOut->mType == WString) aOut->mString = Keep(CopyText(aOut->mString ? aOut->mString : ""));
    if (aOut->mType == WNone && !ArtHasLastError()) SetError("function %s gave no value", aName);
    return aOut->mType != WNone;
}

static bool ParsePrimary(WeakType* aOut)
{
    Skip();
    const char* lAt = gAt;
    size_t lLength = NameLength(gAt);
    char* lEnd;
    *aOut = None();
    if (Accept("(")) return ParseAssign(aOut) && (Accept(")") || SyntaxError("')' expected", 1));
    if (*gAt == '"')
    {
        const char* lClose = strchr(gAt + 1, '"');
        if (!lClose) return SyntaxError("unterminated string", 1);
        *aOut = (WeakType){ WString, 0, 0, Keep(strndup(gAt + 1, lClose - gAt - 1)) };
        gAt = lClose + 1;
        return true;
    }
    if (isdigit((unsigned char)*gAt) || (*gAt == '.' && isdigit((unsigned char)gAt[1])))
    {
        long long lInteger = strtoll(gAt, &lEnd, 10);
        *aOut = *lEnd == '.' || *lEnd == 'e' || *lEnd == 'E' ? Float(strtod(gAt, &lEnd)) : Int(lInteger, WInt);
        gAt = lEnd;
        return true;
    }
    if (!lLength) return SyntaxError(*gAt ? "unexpected character" : "unexpected end", 1);
    gAt += lLength;
    char* lText = Keep(strndup(lAt, lLength));
    if (!strcmp(lText, "true") || !strcmp(lText, "false")) { *aOut = Int(*lText == 't', WBool); return true; }
    if (Accept("(")) return Call(lText, aOut);
    Var* lVar = FindVar(lText);
    if (gCulprits && !lVar) AddCulprit(lText);
    if (gEval && !lVar) FAIL(false, "no variable %s", lText);
    if (lVar) *aOut = lVar->mValue;
    return true;
}

static bool ParseUnary(WeakType* aOut)
{
    char lOp = Accept("!") ? '!' : Accept("-") ? '-' : 0;
    if (!lOp) return ParsePrimary(aOut);
    if (!ParseUnary(aOut)) return false;
    if (!gEval) return true;
    if (lOp == '!') { *aOut = Int(!Truthy(*aOut), WBool); return true; }
    if (aOut->mType == WString) FAIL(false, "cannot negate a string");
    *aOut = aOut->mType == WFloat ? Float(-aOut->mFloat) : Int(-aOut->mInteger, WInt);
    return true;
}

/* aShort: a '&&' or '||' that its left side decides alone. */
static bool Binary(char aOp, WeakType a, WeakType b, WeakType* aOut, bool aShort)
{
    if (aShort) { *aOut = Int(Truthy(a), WBool); return true; }
    if (gStrict && KindOf(a) != KindOf(b)) FAIL(false, "operator %c takes operands of one kind", aOp);
    if (aOp == '&' || aOp == '|') { *aOut = Int(Truthy(b), WBool); return true; }
    if (aOp == '+' && (a.mType == WString || b.mType == WString))
    {
        const char *lA = ToText(a), *lB = ToText(b);
        char* lText = Keep(Alloc(strlen(lA) + strlen(lB) + 1));
        *aOut = (WeakType){ WString, 0, 0, strcat(strcpy(lText, lA), lB) };
        return true;
    }
    bool lStrings = a.mType == WString && b.mType == WString, lCompare = strchr("ENLG<>", aOp) != NULL;
    if ((a.mType == WString || b.mType == WString) && !(lStrings && lCompare)) FAIL(false, "operator %c does not take a string", aOp);
    if (lCompare)
    {
        double d = lStrings ? strcmp(a.mString, b.mString) : Number(a) - Number(b);
        *aOut = Int(aOp == 'E' ? d == 0 : aOp == 'N' ? d != 0 : aOp == '<' ? d < 0 : aOp == 'L' ? d <= 0 : aOp == '>' ? d > 0 : d >= 0, WBool);
        return true;
    }
    if ((aOp == '/' || aOp == '%') && Number(b) == 0) FAIL(false, "division by zero");
    if (a.mType == WFloat || b.mType == WFloat)
    {
        double x = Number(a), y = Number(b);
        *aOut = Float(aOp == '+' ? x + y : aOp == '-' ? x - y : aOp == '*' ? x * y : aOp == '/' ? x / y : fmod(x, y));
        return true;
    }
    int64_t x = a.mInteger, y = b.mInteger;
    *aOut = Int(aOp == '+' ? x + y : aOp == '-' ? x - y : aOp == '*' ? x * y : aOp == '/' ? x / y : x % y, WInt);
    return true;
}

static const char* gOps[] = { "||", "&&", "==", "!=", "<=", ">=", "<", ">", "+", "-", "*", "/", "%" };
static const int gLevels[] = { 0, 1, 2, 2, 3, 3, 3, 3, 4, 4, 5, 5, 5 };
static const char gCodes[] = "|&ENLG<>+-*/%";

static bool ParseBinary(int aLevel, WeakType* aOut)
{
    WeakType b;
    if (!(aLevel == 6 ? ParseUnary(aOut) : ParseBinary(aLevel + 1, aOut))) return false;
    for (int i = 0; i < 13; i++)
    {
        if (gLevels[i] != aLevel || !Accept(gOps[i])) continue;
        bool lEval = gEval, lShort = gEval && strchr("&|", gCodes[i]) && Truthy(*aOut) == (gCodes[i] == '|');
        gEval = lEval && !lShort;
        bool lOk = ParseBinary(aLevel + 1, &b);
        gEval = lEval;
        if (!lOk || (gEval && !Binary(gCodes[i], *aOut, b, aOut, lShort))) return false;
        i = -1;
    }
    return true;
}

static bool ParseAssign(WeakType* aOut)
{
    const char* lAt = (Skip(), gAt);
    size_t lLength = NameLength(gAt);
    gAt += lLength;
    if (lLength && Accept("="))
    {
        char* lTarget = Keep(strndup(lAt, lLength));
        if (gConst) { gAt = lAt; return SyntaxError("assignment in a constant expression", 2); }
        return ParseAssign(aOut) && (!gEval || SetVar(lTarget, aOut));
    }
    gAt = lAt;
    return ParseBinary(0, aOut);
}

static bool ParseAll(const char* aExpression, WeakType* aOut)
{
    gSource = gAt = aExpression ? aExpression : "";
    gErrorAt = NULL;
    do if (!ParseAssign(aOut)) return false; while (Accept(";") && (Skip(), *gAt));
    return !(Skip(), *gAt) || SyntaxError("';' expected", 1);
}

static void Locate(const char* aAt, uint32_t* aLine, uint32_t* aCharIdx)
{
    const char* lLineStart = gSource;
    *aLine = 1;
    for (const char* p = gSource; p < aAt; p++) if (*p == '\n') { (*aLine)++; lLineStart = p + 1; }
    *aCharIdx = aAt - lLineStart;
}

/* A pass that only checks; a failure sets the last error when aReport says so. */
static bool Check(const char* aExpression, bool aConst, bool aReport)
{
    WeakType lIgnored;
    uint32_t lLine, lCharIdx;
    gEval = false;
    gConst = aConst;
    bool lOk = ParseAll(aExpression, &lIgnored);
    gConst = false;
    if (lOk || !aReport) return lOk;
    Locate(gErrorAt, &lLine, &lCharIdx);
    FAIL(false, "%s at line %u, char %u", gParseError, lLine, lCharIdx);
}

static WeakType Execute(const char* aExpression, bool aConst)
{
    WeakType lResult;
    NewEvaluation();
    if (!Check(aExpression, aConst, true)) return None();
    gEval = true;
    bool lOk = ParseAll(aExpression, &lResult);
    gEval = false;
    return lOk ? lResult : None();
}

char* ArtExpressoParse(const char* aExpression) { return Check(aExpression, false, true) ? CopyText(aExpression) : NULL; }
void* ArtExpressoFreeNode(char* aNode) { free(aNode); return NULL; }
WeakType ArtExpressoExecuteParsed(const char* aNode) { return Execute(aNode, false); }
WeakType ArtExpressoExecuteParsedConst(const char* aNode) { return Execute(aNode, true); }
WeakType ArtExpressoExecute(const char* aExpression) { return Execute(aExpression, false); }
WeakType ArtExpressoExecuteConst(const char* aExpression) { return Execute(aExpression, true); }

/* Error number 0 ok, 1 syntax, 2 assignment in a constant expression; the line goes to aContextBuffer. */
#define VALIDATE(aName, aConst) \
    bool aName(const char* aExpression, char* aMessageBuffer, int aMessageBufferSize, char* aContextBuffer, int aContextBufferSize, \
               uint32_t* aErrorNumber, uint32_t* aLineNumber, uint32_t* aCharIdx, uint8_t aFlags) \
    { \
        bool lOk = Check(aExpression, aConst, false); \
        *aErrorNumber = lOk ? 0 : gErrorNumber; \
        *aLineNumber = *aCharIdx = 0; \
        if (!lOk) Locate(gErrorAt, aLineNumber, aCharIdx); \
        const char* lLine = lOk ? "" : gErrorAt - *aCharIdx; \
        if (aMessageBuffer && aMessageBufferSize > 0) snprintf(aMessageBuffer, aMessageBufferSize, "%s", lOk ? "" : gParseError); \
        if (aContextBuffer && aContextBufferSize > 0) snprintf(aContextBuffer, aContextBufferSize, "%.*s", (int)strcspn(lLine, "\n"), lLine); \
        return lOk; \
    }
VALIDATE(ArtExpressoValidate, false)
VALIDATE(ArtExpressoValidateConst, true)

void ArtExpressoFreeCulprits(char** aArray)
{
    for (char** p = aArray; p && *p; p++) free(*p);
    free(aArray);
}

char** ArtExpressoFindCulprits(const char* aExpression, uint32_t* aItemCount)
{
    gCulpritCount = 0;
    gCulprits = Alloc(sizeof(char*));
    bool lOk = Check(aExpression, false, true);
    char** lList = gCulprits;
    gCulprits = NULL;
    *aItemCount = lOk ? gCulpritCount : 0;
    if (!lOk) { ArtExpressoFreeCulprits(lList); lList = NULL; }
    return lList;
}

void ArtExpressoSetStrictTyping(int aState) { gStrict = aState; }
void ArtExpressoSetAutoCreate(int aState) { gAutoCreate = aState; }

/* Functions */
bool ArtExpressoBind(NativeFn aDelegate, const char* aName)
{
    Fn** lSlot = FnSlot(aName);
    if (!*lSlot) { *lSlot = Alloc(sizeof(Fn)); (*lSlot)->mName = CopyText(aName); }
    (*lSlot)->mFn = aDelegate;
    return true;
}

bool ArtExpressoUnbind(const char* aName)
{
    Fn** lSlot = FnSlot(aName);
    Fn* lFn = *lSlot;
    if (!lFn) FAIL(false, "%s is not bound", aName);
    *lSlot = lFn->mNext;
    free(lFn->mName);
    free(lFn);
    return true;
}

bool ArtExpressoBindUnknownFunctionHandler(NativeFn aDelegate) { gUnknown = aDelegate; return true; }
bool ArtExpressoUnbindUnknownFunctionHandler(void) { gUnknown = NULL; return true; }

static WeakType Builtin(const char* aName, WeakType* aArgs, uint32_t aArgCount)
{
    bool lTwo = !strcmp(aName, "min") || !strcmp(aName, "max");
    if (aArgCount != 1u + lTwo) FAIL(None(), "%s takes %d argument(s)", aName, 1 + lTwo);
    WeakType a = aArgs[0];
    if (!strcmp(aName, "str")) return String(ToText(a));
    if (!strcmp(aName, "int")) return Int(a.mType == WString ? strtoll(a.mString, NULL, 10) : (int64_t)Number(a), WInt);
    if (!strcmp(aName, "float")) return Float(a.mType == WString ? strtod(a.mString, NULL) : Number(a));
    if (strchr("lu", *aName))
    {
        if (a.mType != WString) FAIL(None(), "%s takes a string", aName);
        if (*aName == 'l' && aName[1] == 'e') return Int(strlen(a.mString), WInt);
        char* lText = Keep(CopyText(a.mString));
        for (char* p = lText; *p; p++) *p = *aName == 'u' ? toupper((unsigned char)*p) : tolower((unsigned char)*p);
        return (WeakType){ WString, 0, 0, lText };
    }
    if (a.mType == WString || (lTwo && aArgs[1].mType == WString)) FAIL(None(), "%s takes numbers", aName);
    if (!strcmp(aName, "sqrt")) return Float(sqrt(Number(a)));
    if (!strcmp(aName, "abs")) return a.mType == WFloat ? Float(fabs(a.mFloat)) : Int(llabs(a.mInteger), WInt);
    bool lFirst = (Number(a) < Number(aArgs[1])) == (*aName == 'm' && aName[1] == 'i');
    return lFirst ? a : aArgs[1];
}

static bool BindAll(const char* aNames)
{
    char lName[8];
    for (const char* p = aNames; p && sscanf(p, "%7s", lName) == 1; p = strchr(p + 1, ' ')) ArtExpressoBind(Builtin, lName);
    return true;
}

bool ArtExpressoBindStringFunctions(void) { return BindAll("len upper lower"); }
bool ArtExpressoBindMathFunctions(void) { return BindAll("abs min max sqrt"); }
bool ArtExpressoBindStandardFunctions(void) { return BindAll("str int float"); }

/* Variables */
bool ArtExpressoVarExists(const char* aVarName) { return FindVar(aVarName) != NULL; }

WeakType ArtExpressoGetVar(const char* aVarName)
{
    Var* lVar = FindVar(aVarName);
    if (!lVar) FAIL(None(), "no variable %s", aVarName);
    return lVar->mValue;
}

WeakType ArtExpressoSetVar(const char* aVarName, const WeakType* aValue) { Var* lVar = SetVar(aVarName, aValue); return lVar ? lVar->mValue : None(); }

WeakType ArtExpressoSetHashedVar(const char* aNamespaceName, uint32_t aVarNameHash, const WeakType* aValue)
{
    Ns* lNs = aNamespaceName ? NsOrFail(aNamespaceName) : Root();
    if (!lNs) return None();
    for (Var* v = lNs->mVars; v; v = v->mNext)
        if (ArtCalculateTextId(v->mName) == aVarNameHash) { SetValue(v, aValue); return v->mValue; }
    FAIL(None(), "no variable with hash %u", aVarNameHash);
}

bool ArtExpressoReleaseVar(const char* aVarName)
{
    const char* lLeaf;
    Ns* lNs = Parent(aVarName, &lLeaf);
    Var** lSlot = lNs ? VarSlot(lNs, lLeaf) : NULL;
    Var* lVar = lSlot ? *lSlot : NULL;
    if (!lVar) FAIL(false, "no variable %s", aVarName);
    *lSlot = lVar->mNext;
    lVar->mNext = NULL;
    FreeVars(lVar);
    return true;
}

/* Namespaces: a dotted name nests in an existing namespace. */
static Ns* AddNs(const char* aName, Ns* aFrom, uint8_t aKind, uint32_t aObjectId)
{
    const char* lLeaf;
    Ns* lParent = Parent(aName, &lLeaf);
    if (!lParent || Child(lParent, lLeaf, strlen(lLeaf))) FAIL(NULL, "namespace %s exists or has no parent", aName);
    Ns* lNs = aFrom ? CopyNs(aFrom, false) : Alloc(sizeof(Ns));
    free(lNs->mName);
    lNs->mName = CopyText(lLeaf);
    lNs->mKind = aKind;
    lNs->mObjectId = aObjectId;
    lNs->mNext = lParent->mChildren;
    return lParent->mChildren = lNs;
}

static bool RemoveNs(const char* aName, uint8_t aKind)
{
    const char* lLeaf;
    Ns* lParent = Parent(aName, &lLeaf);
    for (Ns** p = lParent ? &lParent->mChildren : NULL; p && *p; p = &(*p)->mNext)
        if (!strcmp((*p)->mName, lLeaf) && (*p)->mKind == aKind) { Ns* lNs = *p; *p = lNs->mNext; lNs->mNext = NULL; FreeNs(lNs); return true; }
    FAIL(false, "no namespace %s", aName);
}

bool ArtExpressoCreateNamespace(const char* aNamespace) { return AddNs(aNamespace, NULL, 0, 0) != NULL; }
bool ArtExpressoReleaseNamespace(const char* aNamespace) { return RemoveNs(aNamespace, 0); }

bool ArtExpressoCloneNamespace(const char* aSourceNamespace, const char* aNewNamespace)
{
    Ns* lSource = NsOrFail(aSourceNamespace);
    return lSource && AddNs(aNewNamespace, lSource, 0, 0);
}

/* Object namespaces are named by the decimal id: kind 1 for prototypes, 2 for instances. */
static bool ObjectNs(uint32_t aId, uint8_t aKind, bool aCreate)
{
    char lName[16];
    Object* lObject = FindObject(RepoOrFail(), aId);
    snprintf(lName, sizeof lName, "%u", aId);
    if (aCreate && (!lObject || lObject->mKind != aKind - 1)) FAIL(false, "no %s %u", aKind == 1 ? "prototype" : "instance", aId);
    return aCreate ? AddNs(lName, NULL, aKind, aId) != NULL : RemoveNs(lName, aKind);
}

bool ArtExpressoCreatePrototypeNamespace(uint32_t aPrototypeId) { return ObjectNs(aPrototypeId, 1, true); }
bool ArtExpressoCreateInstanceNamespace(uint32_t aInstanceId) { return ObjectNs(aInstanceId, 2, true); }
bool ArtExpressoReleasePrototypeNamespace(uint32_t aPrototypeId) { return ObjectNs(aPrototypeId, 1, false); }
bool ArtExpressoReleaseInstanceNamespace(uint32_t aInstanceId) { return ObjectNs(aInstanceId, 2, false); }

Ns* ArtExpressoGetNamespace(const char* aNamespaceName) { return NsOrFail(aNamespaceName); }

Ns* ArtExpressoGetGlobalNamespace(void) { return Root(); }
bool ArtExpressoClearGlobalNamespace(void) { FreeVars(Root()->mVars); gRoot->mVars = NULL; return true; }

void ArtExpressoPushScriptState(void)
{
    gStates = realloc(gStates, (gStateCount + 1) * sizeof(Ns*));
    gStates[gStateCount++] = CopyNs(Root(), false);
}

void ArtExpressoPopScriptState(void)
{
    if (!gStateCount) FAIL(, "no script state pushed");
    FreeNs(gRoot);
    gRoot = gStates[--gStateCount];
}

static void EachNs(Ns* aNs, NamedFn aFunction, bool aDeep)
{
    for (Ns* c = aNs->mChildren; c; c = c->mNext) { aFunction(c->mName, c); if (aDeep) EachNs(c, aFunction, true); }
}

void ArtForEachNamespace(NamedFn aFunction) { EachNs(Root(), aFunction, true); }
void ArtForEachNamespaceInNamespace(Ns* aNamespace, NamedFn aFunction) { EachNs(aNamespace, aFunction, false); }
void ArtForEachVariableInNamespace(Ns* aNamespace, void (*aFunction)(const char*, WeakType)) { for (Var* v = aNamespace->mVars; v; v = v->mNext) aFunction(v->mName, v->mValue); }

static void EachObjectNs(NamedFn aFunction, uint16_t aRegionId, uint8_t aKind)
{
    Repo* lRepo = RepoOrFail();
    for (Ns* c = Root()->mChildren; lRepo && c; c = c->mNext)
    {
        Object* lObject = FindObject(lRepo, c->mObjectId);
        if (c->mKind == aKind && lObject && lObject->mRegion == aRegionId) aFunction(c->mName, c);
    }
}

void ArtForEachPrototypeNamespace(NamedFn aFunction, uint16_t aRegionId) { EachObjectNs(aFunction, aRegionId, 1); }
void ArtForEachInstanceNamespace(NamedFn aFunction, uint16_t aRegionId) { EachObjectNs(aFunction, aRegionId, 2); }

/* Called by ArtShutdown: every variable, namespace, saved state and bound function goes. */
void ArtShutdownExpresso(void)
{
    while (gStateCount) FreeNs(gStates[--gStateCount]);
    FreeNs(gRoot);
    gRoot = NULL;
    while (gFns) ArtExpressoUnbind(gFns->mName);
    gUnknown = NULL;
    gStrict = false;
    gAutoCreate = true;
    NewEvaluation();
}
